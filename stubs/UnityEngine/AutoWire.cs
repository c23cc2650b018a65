// Stand-in for the Unity engine: AutoWire - blank stand-ins for the references a scene or prefab would set.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // With EngineHost.AutoWire on, a component added with AddComponent gets, before its Awake, a blank stand-in
    // for each serialized field (public or [SerializeField]) that holds no Unity object:
    // - a component type: a child GameObject named after the field, carrying that component (a script of the
    //   game's own only under a Canvas)
    //   (a Transform or GameObject field gets the plain child);
    // - art (Sprite, Texture, Material, Font, RuntimeAnimatorController): a blank asset named after the field.
    // A component of the field's type that the object already has is used instead, and a [Serializable] class
    // field gets a new instance and an array or list field an empty one, as Unity's serializer gives.
    // Fields marked [NonSerialized], ScriptableObjects (data), abstract types and the engine's own classes are left alone.
    internal static class AutoWirer
    {
        [ThreadStatic] private static List<Type> s_Wiring;

        private static readonly HashSet<Type> Bases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(EventSystems.UIBehaviour)
        };

        public static void Wire(Component c)
        {
            var type = c.GetType();
            if (type.Assembly == typeof(Object).Assembly) return;
            s_Wiring ??= new List<Type>();
            if (s_Wiring.Count >= 6) return;
            s_Wiring.Add(type);
            try
            {
                for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                        if (!(f.GetValue(c) is null)) continue;
                        if (!typeof(Object).IsAssignableFrom(f.FieldType))
                        {
                            // Unity's serializer never leaves an array, a list or a [Serializable] class field empty.
                            if (f.FieldType.IsArray)
                                f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                            else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                                f.SetValue(c, Activator.CreateInstance(f.FieldType));
                            else if (f.FieldType.IsClass && f.FieldType.IsSerializable && !f.FieldType.IsAbstract && f.FieldType != typeof(string)
                                && !typeof(System.Collections.IEnumerable).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                                && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                                f.SetValue(c, Activator.CreateInstance(f.FieldType));
                            continue;
                        }
                        var value = typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Transform) && c.gameObject.GetComponent(f.FieldType) is Component own ? own : Blank(c, f);
                        if (value != null) f.SetValue(c, value);
                    }
            }
            finally { s_Wiring.RemoveAt(s_Wiring.Count - 1); }
        }

        private static Object Blank(Component owner, FieldInfo f)
        {
            var ft = f.FieldType;
            string name = f.Name.TrimStart('_');
            if (ft == typeof(Sprite) || ft == typeof(Texture) || ft == typeof(Texture2D) || ft == typeof(Material)
                || ft == typeof(Font) || ft == typeof(RuntimeAnimatorController))
            {
                var asset = ft == typeof(Texture) || ft == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(ft);
                asset.name = name;
                return asset;
            }
            bool isObject = ft == typeof(GameObject);
            if (!isObject && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || Bases.Contains(ft))) return null;
            foreach (var wiring in s_Wiring) if (ft.IsAssignableFrom(wiring)) return null; // no endless nesting
            // A script of the game's own is made only for the UI (under a Canvas); elsewhere such a reference is
            // set by the game or by the scene.
            if (!isObject && ft.Assembly != typeof(Object).Assembly && owner.GetComponentInParent<Canvas>(true) == null) return null;
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (isObject) return child;
            if (ft == typeof(Transform)) return child.transform;
            return child.AddComponent(ft);
        }
    }
}

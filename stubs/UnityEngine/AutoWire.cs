// Stand-in for the Unity engine (part 17: AutoWire - blank stand-ins for the references a scene or prefab would set).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // With EngineHost.AutoWire on, a component added with AddComponent gets, before its Awake, a blank stand-in
    // for each serialized field (public or [SerializeField]) that holds no Unity object:
    // - a component type: a child GameObject named after the field, carrying that component
    //   (a Transform or GameObject field gets the plain child);
    // - art (Sprite, Texture, Material, Font, RuntimeAnimatorController): a blank asset named after the field.
    // Arrays, lists, ScriptableObjects (data), abstract types and the engine's own classes are left alone.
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
                        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                        if (!typeof(Object).IsAssignableFrom(f.FieldType) || !(f.GetValue(c) is null)) continue;
                        var value = Blank(c, f);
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
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (isObject) return child;
            if (ft == typeof(Transform)) return child.transform;
            return child.AddComponent(ft);
        }
    }
}

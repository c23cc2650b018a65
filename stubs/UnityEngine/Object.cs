// Stand-in for the Unity engine: Object, Instantiate, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        private static bool IsNull(Object o) => o is null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = IsNull(a), bIsNull = IsNull(b);
            if (aIsNull || bIsNull) return aIsNull && bIsNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Destroy takes effect at the end of the current frame (or after `t` seconds of game time).
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it moves the object to a scene that survives a
        /// Single scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // The components (or GameObjects) of type T on active objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        // Clones a GameObject tree (or a component's tree, returning the clone's component, or a ScriptableObject).
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Engine.CallScriptable(so, "Awake");
            Engine.CallScriptable(so, "OnEnable");
            return so;
        }
    }

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are read here as Unity's serialisation reads them
    // Instantiate: clones a GameObject tree (or a ScriptableObject) with its components' fields.
    internal static class Cloner
    {
        public static Object Clone(Object original)
        {
            if (original is null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go);
            if (original is Component c)
            {
                var root = CloneTree(c.gameObject);
                int index = c.gameObject.m_Components.IndexOf(c);
                return root.m_Components[index];
            }
            if (original is ScriptableObject so)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                Engine.CallScriptable(copy, "Awake");
                Engine.CallScriptable(copy, "OnEnable");
                return copy;
            }
            throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
        }

        private static GameObject CloneTree(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CreateShell(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

            // The clone is a root object placed where the original is in the world.
            root.transform.localPosition = original.transform.position;
            root.transform.localRotation = original.transform.rotation;
            Engine.ActivateTree(root);
            return root;
        }

        private static GameObject CreateShell(GameObject original, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(original.name);
            go.m_ActiveSelf = original.m_ActiveSelf;
            go.tag = original.tag;
            map[original] = go;
            var originalTransform = original.transform;
            foreach (var c in original.m_Components)
            {
                Component clone;
                if (c is Transform)
                {
                    clone = c is RectTransform && !(go.transform is RectTransform) ? go.ReplaceTransformWithRect() : go.transform;
                }
                else clone = go.CreateComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)clone).m_Enabled = b.m_Enabled;
                map[c] = clone;
                pairs.Add((c, clone));
            }
            go.transform.localPosition = originalTransform.localPosition;
            go.transform.localRotation = originalTransform.localRotation;
            go.transform.localScale = originalTransform.localScale;
            foreach (var child in originalTransform.m_Children)
            {
                var childClone = CreateShell(child.gameObject, map, pairs);
                childClone.transform.SetParentRaw(go.transform, false);
            }
            return go;
        }

        private static readonly HashSet<Type> EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject)
        };

        // The fields Unity's serialisation would carry over: public or [SerializeField], not [NonSerialized],
        // of a serialisable type. The stand-in's own holders (Text, Image, Button...) copy all their fields.
        internal static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            for (var t = type; t != null && !EngineBases.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))) continue;
                    yield return f;
                }
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.Namespace?.StartsWith("System") == true) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        // Unity objects inside the cloned tree are remapped to their clones, others are kept; arrays, lists
        // and [Serializable] plain classes are copied, as Unity's serialisation does.
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null here, whatever its type; Unity's serialisation gives a null
            // field of a [Serializable] plain class a new default instance instead.
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            var type = value.GetType();
            if (value is Object || type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array arr && arr.Rank == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[value] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsValueType) return value;
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace?.StartsWith("System") != true)
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                // Registering the copy in the map means a plain object reached by two fields gives
                // one shared copy; Unity's serialisation, without [SerializeReference], would give
                // each field a copy of its own.
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
#pragma warning restore SYSLIB0050
}

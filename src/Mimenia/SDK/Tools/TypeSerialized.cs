using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary> A type kept by its full name, so that assets can hold it </summary>
    [Serializable]
    public class TypeSerialized
    {
        [SerializeField]
        private string typeName;

        private Type type;

        public Type Type => type ??= string.IsNullOrEmpty(typeName) ? null : System.Type.GetType(typeName);

        public static implicit operator TypeSerialized(Type _type)
        {
            return new TypeSerialized {type = _type, typeName = _type?.AssemblyQualifiedName};
        }
    }

    /// <summary> Limits a TypeSerialized field to the subtypes of the given type </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeSerialisedFilterAttribute : PropertyAttribute
    {
        public TypeSerialisedFilterAttribute(Type _baseType)
        {
        }
    }
}

/*
 * Attribute for classes, fields or properties that holds a foldout group name, "$ToString" by
 * default, and optionally a property name.
 */
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Class |
        AttributeTargets.Field |
        AttributeTargets.Property)]
    public class FoldoutClassAttribute : Attribute
    {
        public readonly string GroupName;
        public readonly string PropertyName;

        public FoldoutClassAttribute(string _groupName = "$ToString")
        {
            GroupName = _groupName;
        }

        public FoldoutClassAttribute(string _groupName, string _propertyName)
        {
            // Every "$" is stripped, so "$Title" is stored as "Title"; a null name throws here.
            _propertyName = _propertyName.Replace("$", string.Empty);
            GroupName = _groupName;
            PropertyName = _propertyName;
        }
    }
}

/*
 * Foldout group attribute with an extra PropertyName field. Both constructors pass the group name,
 * order and optional expanded state straight to the base and leave PropertyName unset.
 */
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class PropertyFoldoutGroupAttribute : FoldoutGroupAttribute
    {
        public string PropertyName;

        public PropertyFoldoutGroupAttribute(string _groupName, int _order = 0) : base(_groupName, _order)
        {
        }

        public PropertyFoldoutGroupAttribute(string _groupName, bool _expanded, int _order = 0) : base(_groupName, _expanded, _order)
        {
        }
    }
}

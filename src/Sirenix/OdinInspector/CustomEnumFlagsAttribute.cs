/*
 * Inspector attribute for fields or properties that records the enum type passed to its
 * constructor.
 */
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Field |
        AttributeTargets.Property)]
    public class CustomEnumFlagsAttribute : PropertyAttribute
    {
        public readonly Type EnumType;

        public CustomEnumFlagsAttribute(Type _enumType)
        {
            EnumType = _enumType;
        }
    }
}

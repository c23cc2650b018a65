/*
 * Inspector attribute for fields or properties with a PreviewOnly flag that defaults to false.
 */
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Field |
        AttributeTargets.Property)]
    public class TimeAttribute : PropertyAttribute
    {
        public bool PreviewOnly;

        public TimeAttribute()
        {
        }
    }
}

/*
 * Inspector attribute holding a label string; it may be applied several times to one target and is
 * not inherited.
 */
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public class NullSuffixLabelAttribute : PropertyAttribute
    {
        public string Label;

        public NullSuffixLabelAttribute(string _label)
        {
            Label = _label;
        }
    }
}

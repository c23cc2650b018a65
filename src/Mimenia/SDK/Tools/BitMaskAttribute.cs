using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary> The inspector draws the enum field as a mask of the given flags type's bits </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BitMaskAttribute : PropertyAttribute
    {
        public BitMaskAttribute(Type _propType)
        {
        }
    }
}

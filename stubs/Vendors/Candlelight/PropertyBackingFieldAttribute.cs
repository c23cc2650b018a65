// Stand-in for Candlelight's Property Backing Field package (namespace Candlelight).
// Marks a serialized field as the backing field of a property so that the inspector sets it
// through the property. Outside the editor it only records the property's name.
using System;
using UnityEngine;

namespace Candlelight
{
    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyBackingFieldAttribute : PropertyAttribute
    {
        public string PropertyName { get; }

        public PropertyBackingFieldAttribute(string _propertyName)
        {
            PropertyName = _propertyName;
        }
    }
}

/*
 * Inspector property attributes that carry a display name. The abstract base stores the name, and
 * the object and Vector3 subclasses only pass it through, giving a separate attribute type for
 * each kind.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public abstract class ReadOnlyPropertyAttribute : PropertyAttribute
    {
        public string Displayname { get; private set; }

        public ReadOnlyPropertyAttribute(string displayName)
        {
            Displayname = displayName;
        }
    }

    public class ReadOnlyObjectAttribute : ReadOnlyPropertyAttribute
    {
        public ReadOnlyObjectAttribute(string displayName) : base(displayName)
        {
        }
    }

    public class ReadOnlyVector3Attribute : ReadOnlyPropertyAttribute
    {
        public ReadOnlyVector3Attribute(string displayName) : base(displayName)
        {
        }
    }
}

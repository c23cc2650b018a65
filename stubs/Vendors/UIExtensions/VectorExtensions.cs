// Stand-in for the UI extension helpers imported as namespace UIExtensions.
// src/ calls one of them: Vector3.Ceil() (EntityRoadBuilder rounds a footprint size up).
using System;
using UnityEngine;

namespace UIExtensions
{
    public static class VectorExtensions
    {
        /// <summary>Each component rounded up to a whole number, e.g. (1.2, 0, 2.5) gives (2, 0, 3).</summary>
        public static Vector3 Ceil(this Vector3 _v)
        {
            return new Vector3(MathF.Ceiling(_v.x), MathF.Ceiling(_v.y), MathF.Ceiling(_v.z));
        }
    }
}

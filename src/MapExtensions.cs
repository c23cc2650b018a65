using System.Collections.Generic;
using UnityEngine;

/// <summary> Extension methods of the map's geometry and of the zone table </summary>
public static class MapExtensions
{
    /// <summary> Sets the value of the key, whether or not the dictionary already has it </summary>
    public static void Replace<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _value)
    {
        _dictionary[_key] = _value;
    }

    public static bool IsInside(this Vector3 _point, Bounds _bounds)
    {
        return _bounds.Contains(_point);
    }

    /// <summary> The overlap of two boxes (flat where they only touch), or null when they are apart </summary>
    public static Bounds? GetIntersect(this Bounds _a, Bounds _b)
    {
        var min = new Vector3(Mathf.Max(_a.min.x, _b.min.x), Mathf.Max(_a.min.y, _b.min.y), Mathf.Max(_a.min.z, _b.min.z));
        var max = new Vector3(Mathf.Min(_a.max.x, _b.max.x), Mathf.Min(_a.max.y, _b.max.y), Mathf.Min(_a.max.z, _b.max.z));
        if (min.x > max.x || min.y > max.y || min.z > max.z)
            return null;
        return new Bounds((min + max) * 0.5f, max - min);
    }

    public static Vector3 SetY(this Vector3 _v, float _y)
    {
        return new Vector3(_v.x, _y, _v.z);
    }
}

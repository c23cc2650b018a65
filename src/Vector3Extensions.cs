using UnityEngine;

public static class Vector3Extensions
{
    /// <summary> The sign of each component (1 for zero and up, -1 below zero), e.g. (-2, 0, 3) gives (-1, 1, 1) </summary>
    public static Vector3 Sign(this Vector3 _v)
    {
        return new Vector3(_v.x >= 0f ? 1f : -1f, _v.y >= 0f ? 1f : -1f, _v.z >= 0f ? 1f : -1f);
    }
}

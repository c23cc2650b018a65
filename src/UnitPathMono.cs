using System.Collections.Generic;
using UnityEngine;

/// <summary> A path for units on the map: its points in world coordinates, from the child objects when none are set </summary>
public class UnitPathMono : MonoBehaviour
{
    public List<Vector3> Points = new List<Vector3>();

    public IList<Vector3> Path
    {
        get
        {
            if (Points.Count == 0)
            {
                foreach (Transform child in transform)
                    Points.Add(child.position);
            }
            return Points;
        }
    }
}

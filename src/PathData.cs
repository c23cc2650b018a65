using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> A route on the map: its nodes in world positions, from the far end to the stop </summary>
[Serializable]
public class PathData
{
    [Serializable]
    public class Node
    {
        public Vector3 position;
    }

    public List<Node> nodes = new List<Node>();
}

using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary> An object that stands on the map grid and takes taps </summary>
public interface IMapObject : IClickable
{
    GameObject gameObject { get; }
    Transform transform { get; }
    /// <summary> Footprint on the map </summary>
    Vector3 Size { get; }
}

/// <summary> Placement on the navigation grid </summary>
public static class Map
{
    /// <summary>
    /// Moves a footprint of _size onto the grid: an odd number of cells is centred on a cell, an
    /// even one on a cell corner, e.g. on a grid of 1 a 1-wide object at 2.2 goes to 2.5, a
    /// 2-wide one to 2.
    /// </summary>
    public static Vector3 SnapToNavGrid(Vector3 _position, Vector3 _size)
    {
        GridGraph graph = AstarPath.active.astarData.gridGraph;
        Vector3 origin = graph.center - new Vector3(graph.width, 0, graph.depth) * (graph.nodeSize * 0.5f);
        return new Vector3(Snap(_position.x, origin.x, _size.x, graph.nodeSize), _position.y, Snap(_position.z, origin.z, _size.z, graph.nodeSize));
    }

    private static float Snap(float _value, float _origin, float _size, float _nodeSize)
    {
        int cells = Mathf.RoundToInt(_size / _nodeSize);
        float offset = cells % 2 == 1 ? _nodeSize * 0.5f : 0f;
        return _origin + offset + Mathf.Round((_value - _origin - offset) / _nodeSize) * _nodeSize;
    }
}

/// <summary>
/// The object grid of the map, cell for cell of the pathfinding grid: the area that each cell
/// belongs to and the map objects that stand on it.
/// </summary>
public class MapSimple
{
    private static MapSimple instance;

    /// <summary> The grid of the active pathfinding graph; a new graph gets a new grid </summary>
    public static MapSimple Instance
    {
        get
        {
            GridGraph graph = AstarPath.active.astarData.gridGraph;
            if (instance == null || instance.graph != graph)
                instance = new MapSimple(graph);
            return instance;
        }
    }

    private readonly GridGraph graph;
    private readonly int[] areas;
    private readonly Dictionary<int, List<IMapObject>> cells = new Dictionary<int, List<IMapObject>>();
    private readonly Dictionary<IMapObject, List<int>> objects = new Dictionary<IMapObject, List<int>>();

    private MapSimple(GridGraph _graph)
    {
        graph = _graph;
        areas = new int[_graph.nodes.Length];
        for (int i = 0; i < areas.Length; i++)
            areas[i] = -1;
    }

    /// <summary> The nodes under a footprint; at least the node under its centre </summary>
    public List<GridNode> NodesIn(Vector3 _center, Vector3 _size)
    {
        float inset = graph.nodeSize * 0.01f;
        var half = new Vector3(Mathf.Max(_size.x * 0.5f - inset, 0f), 0f, Mathf.Max(_size.z * 0.5f - inset, 0f));
        var min = (GridNode) graph.GetNearest(_center - half).node;
        var max = (GridNode) graph.GetNearest(_center + half).node;
        var result = new List<GridNode>();
        for (int z = min.ZCoordinateInGrid; z <= max.ZCoordinateInGrid; z++)
        {
            for (int x = min.XCoordinateInGrid; x <= max.XCoordinateInGrid; x++)
                result.Add(graph.nodes[z * graph.width + x]);
        }
        return result;
    }

    /// <summary> Marks the cells whose centres lie in the bounds as the area's </summary>
    public void AreaSet(Bounds _bounds, int _area)
    {
        foreach (GridNode node in graph.nodes)
        {
            if (_bounds.Contains((Vector3) node.position))
                areas[node.NodeIndex] = _area;
        }
    }

    /// <summary> Puts the object onto the cells under its footprint at _position (moving it if it stood elsewhere) </summary>
    public void ObjectPut(IMapObject _object, Vector3 _position)
    {
        ObjectRemove(_object);
        var taken = new List<int>();
        foreach (GridNode node in NodesIn(_position, _object.Size))
        {
            if (!cells.TryGetValue(node.NodeIndex, out var list))
                cells[node.NodeIndex] = list = new List<IMapObject>();
            list.Add(_object);
            taken.Add(node.NodeIndex);
        }
        objects[_object] = taken;
    }

    public void ObjectRemove(IMapObject _object)
    {
        if (!objects.TryGetValue(_object, out var taken))
            return;
        foreach (int index in taken)
            cells[index].Remove(_object);
        objects.Remove(_object);
    }

    /// <summary> The object standing on the cell under the point, or null </summary>
    public IMapObject ObjectGet(Vector3 _position)
    {
        return cells.TryGetValue(graph.GetNearest(_position).node.NodeIndex, out var list) && list.Count > 0 ? list[0] : null;
    }
}

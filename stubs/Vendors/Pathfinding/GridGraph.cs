// Stand-in for the A* Pathfinding Project (namespace Pathfinding): a small working grid graph.
// AstarPath.active.astarData.gridGraph is a width × depth grid of square nodes of nodeSize world
// units, centred on center in the XZ plane; each node has its real world position (Int3) and an
// area number. GetNearest finds the node under a world point. The game runs no path searches, so
// there are none here.
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>An integer world position in thousandths of a unit.</summary>
    public struct Int3
    {
        public const int Precision = 1000;

        public int x;
        public int y;
        public int z;

        public Int3(int _x, int _y, int _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static explicit operator Vector3(Int3 _p)
        {
            return new Vector3(_p.x / (float)Precision, _p.y / (float)Precision, _p.z / (float)Precision);
        }

        public static explicit operator Int3(Vector3 _p)
        {
            return new Int3(Mathf.RoundToInt(_p.x * Precision), Mathf.RoundToInt(_p.y * Precision), Mathf.RoundToInt(_p.z * Precision));
        }

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public abstract class GraphNode
    {
        /// <summary>World position of the node's centre.</summary>
        public Int3 position;

        /// <summary>Index of the node in its graph's node array.</summary>
        public int NodeIndex { get; internal set; }

        /// <summary>The connected region (zone) the node belongs to.</summary>
        public int area;
    }

    public sealed class GridNode : GraphNode
    {
        public int XCoordinateInGrid { get; internal set; }
        public int ZCoordinateInGrid { get; internal set; }
    }

    /// <summary>The answer of a nearest-node query.</summary>
    public struct NNInfo
    {
        public GraphNode node;

        /// <summary>The query point clamped onto the node's square.</summary>
        public Vector3 position;
    }

    public sealed class GridGraph
    {
        public int width = 64;
        public int depth = 64;
        public float nodeSize = 1f;
        public Vector3 center = Vector3.zero;

        private GridNode[] built;
        private GraphTransform transform;

        /// <summary>Nodes in rows of width: index = z * width + x. Built on first use or by Scan.</summary>
        public GridNode[] nodes => built ?? Scan();

        public void SetDimensions(int _width, int _depth, float _nodeSize)
        {
            width = _width;
            depth = _depth;
            nodeSize = _nodeSize;
            built = null;
        }

        /// <summary>Builds the nodes from the current dimensions; areas start at 0.</summary>
        public GridNode[] Scan()
        {
            transform = new GraphTransform(center, width, depth, nodeSize);
            built = new GridNode[width * depth];
            for (var z = 0; z < depth; z++)
            {
                for (var x = 0; x < width; x++)
                {
                    var index = z * width + x;
                    built[index] = new GridNode
                    {
                        NodeIndex = index,
                        XCoordinateInGrid = x,
                        ZCoordinateInGrid = z,
                        position = (Int3)transform.CellToWorld(x, z)
                    };
                }
            }

            return built;
        }

        public NNInfo GetNearest(Vector3 _position)
        {
            var all = nodes;
            if (all.Length == 0) return new NNInfo { position = _position };

            transform.WorldToCell(_position, out var x, out var z);
            var node = all[z * width + x];
            var cell = (Vector3)node.position;
            var half = nodeSize * 0.5f;
            return new NNInfo
            {
                node = node,
                position = new Vector3(Mathf.Clamp(_position.x, cell.x - half, cell.x + half), cell.y,
                    Mathf.Clamp(_position.z, cell.z - half, cell.z + half))
            };
        }
    }

    public sealed class AstarData
    {
        public GridGraph gridGraph = new GridGraph();
    }

    /// <summary>The scene's pathfinding manager; the last one awoken is active.</summary>
    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;

        public AstarData astarData = new AstarData();

        protected virtual void Awake()
        {
            active = this;
        }

        protected virtual void OnDestroy()
        {
            if (active == this) active = null;
        }
    }
}

namespace Pathfinding.Util
{
    /// <summary>Converts between grid cells and world positions for a grid centred on a point.</summary>
    public sealed class GraphTransform
    {
        private readonly Vector3 origin;
        private readonly int width;
        private readonly int depth;
        private readonly float nodeSize;

        public GraphTransform(Vector3 _center, int _width, int _depth, float _nodeSize)
        {
            width = _width;
            depth = _depth;
            nodeSize = _nodeSize;
            origin = _center - new Vector3(_width * _nodeSize * 0.5f, 0, _depth * _nodeSize * 0.5f);
        }

        /// <summary>World position of the centre of cell (x, z).</summary>
        public Vector3 CellToWorld(int _x, int _z)
        {
            return origin + new Vector3((_x + 0.5f) * nodeSize, 0, (_z + 0.5f) * nodeSize);
        }

        /// <summary>The cell under a world point, clamped to the grid.</summary>
        public void WorldToCell(Vector3 _position, out int _x, out int _z)
        {
            var local = _position - origin;
            _x = Mathf.Clamp(Mathf.FloorToInt(local.x / nodeSize), 0, width - 1);
            _z = Mathf.Clamp(Mathf.FloorToInt(local.z / nodeSize), 0, depth - 1);
        }
    }
}

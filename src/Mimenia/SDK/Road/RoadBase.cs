using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    /// <summary> One tile of a road, kept by the index of its node on the navigation grid </summary>
    public class RoadPoint
    {
    }

    /// <summary>
    /// A road of the player's map, tile by tile. A road piece dropped on the map lays the tiles
    /// under its footprint: the new ones are paid per tile through the builder of the piece.
    /// Tiles go only onto unlocked areas and free cells.
    /// </summary>
    public abstract class RoadBase : PlayerStored
    {
        /// <summary> The piece being laid; it takes the payment </summary>
        public EntityRoadBuilder RoadBuilder { get; set; }

        /// <summary> The tiles by node index </summary>
        public readonly Dictionary<int, RoadPoint> Points = new Dictionary<int, RoadPoint>();

        /// <summary> Lays the footprint of the RoadBuilder's piece centred at _position (snapped to the grid) </summary>
        public void AddPoint(Vector3 _position)
        {
            var map = RoadBuilder.GetData<Entities.ComponentMapObjectData>();
            Vector3 size = map.CustomMapSize ?? map.MapSize;
            var tiles = MapSimple.Instance.NodesIn(Map.SnapToNavGrid(_position, size), size);
            tiles.RemoveAll(_n => Points.ContainsKey(_n.NodeIndex));
            if (tiles.Count == 0)
                return;
            foreach (var tile in tiles)
            {
                Vector3 point = (Vector3) tile.position;
                Area area = AreaManager.FindArea(point);
                if (area == null || !area.Unlocked || MapSimple.Instance.ObjectGet(point) != null)
                {
                    Debug.Log(GetType().Name + ": no room for the road at " + point);
                    return;
                }
            }

            if (RoadBuilder.TakeMoney(tiles.Count, () => Lay(tiles), null))
                Lay(tiles);
        }

        private void Lay(List<GridNode> _tiles)
        {
            foreach (var tile in _tiles)
                Points[tile.NodeIndex] = new RoadPoint();
        }

        public override JsonObject Serialize()
        {
            var tiles = new JsonArray();
            foreach (int index in Points.Keys)
                tiles.Add(index);
            return new JsonObject {{"p", tiles}};
        }

        public override void Deserialize(JsonObject _data)
        {
            Points.Clear();
            if (_data == null)
                return;
            GridNode[] nodes = AstarPath.active.astarData.gridGraph.nodes;
            foreach (object index in _data.Get("p", new JsonArray()))
            {
                GridNode node = nodes[index.Cast(0)];
                Points[node.NodeIndex] = new RoadPoint();
            }
        }
    }

    /// <summary> The highway, where the cars go </summary>
    public class TheRoad : RoadBase
    {
        public new const string NameShort = "rd";
        public new const string NameFull = "Road";

        public static TheRoad Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }
    }

    /// <summary> The footpath </summary>
    public class Path : RoadBase
    {
        public new const string NameShort = "pt";
        public new const string NameFull = "Path";

        public static Path Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }
    }
}

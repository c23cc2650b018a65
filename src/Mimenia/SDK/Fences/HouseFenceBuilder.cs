/*
 * Lays a ring of fence pieces on the grid cells around each house listed under "fences" in the
 * areas content, and lays them all again each time this player's data loads. Each piece is a new
 * game object under this builder, with a SpriteRenderer and a FenceView. The doors dictionary is
 * the only state that gets saved: Deserialize fills it, Lay reads it to pick the starting door,
 * and OnClick rewrites it on taps. Piece indices follow the order in which Lay walks the ring, so
 * changing that loop moves the saved doors.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences
{
    /// <summary>
    /// Lays the fences around the houses that Content/areas.json names: one piece on each grid
    /// cell around the house. A tapped piece becomes the fence's door (the old door turns back
    /// into fence), and a tapped door closes again. The doors are saved.
    /// </summary>
    public class HouseFenceBuilder : PlayerStored
    {
        public new const string NameShort = "fn";
        public new const string NameFull = "Fences";

        public static HouseFenceBuilder Instance { get; private set; }

        public readonly List<HouseFence> Fences = new List<HouseFence>();

        /// <summary> The door's piece index by fence id; -1 for none </summary>
        private readonly Dictionary<int, int> doors = new Dictionary<int, int>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            Player.OnLoaded += OnPlayerLoaded;
        }

        private void OnDisable()
        {
            Player.OnLoaded -= OnPlayerLoaded;
        }

        private void OnPlayerLoaded(Player _player, bool _firstLoad)
        {
            // The load event fires for any player, so only this builder's own player triggers a
            // build.
            if (_player == Player)
                Build();
        }

        /// <summary> Lays every fence anew around its house as it stands now </summary>
        public void Build()
        {
            // Old pieces are destroyed first, so a rebuild never leaves two rings on top of each
            // other.
            foreach (var fence in Fences)
            {
                foreach (var tile in fence.FenceTiles)
                    Destroy(tile.go);
            }
            Fences.Clear();

            foreach (JsonObject data in Content.Read("areas").Get("fences", new JsonArray()))
            {
                // A fence whose house id has no entity is skipped, and it gets no pieces.
                EntityBase house = Player.Entities.GetEntityByID(data.Get("house", -1));
                if (house != null)
                    Fences.Add(Lay(data, house));
            }
        }

        private HouseFence Lay(JsonObject _data, EntityBase _house)
        {
            var fence = new HouseFence {HouseId = (ushort) _house.ID, FenceID = _data.Get("id", 0)};
            GridGraph graph = AstarPath.active.astarData.gridGraph;
            var map = _house.GetData<ComponentMapObjectData>();
            var inside = MapSimple.Instance.NodesIn(_house.ViewObjectPosition, map != null ? map.MapSize : Vector3.one);
            // The box is one cell wider than the house on each side. For example, a house on x
            // 4..5 and z 7..8 gives x 3..6 and z 6..9, a ring of 12 cells. With no nodes inside,
            // the box stays inverted and no pieces are laid.
            int minX = int.MaxValue, minZ = int.MaxValue, maxX = int.MinValue, maxZ = int.MinValue;
            foreach (GridNode node in inside)
            {
                minX = Mathf.Min(minX, node.XCoordinateInGrid - 1);
                maxX = Mathf.Max(maxX, node.XCoordinateInGrid + 1);
                minZ = Mathf.Min(minZ, node.ZCoordinateInGrid - 1);
                maxZ = Mathf.Max(maxZ, node.ZCoordinateInGrid + 1);
            }

            var sprites = new JsonObject {{"Door", _data.Get("door", "door")}, {"Fence", _data.Get("fence", "fence")}};
            int door = doors.GetOrDefault(fence.FenceID, -1);
            for (int z = minZ; z <= maxZ; z++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    // Cells inside the box are skipped, so only the border ring gets pieces.
                    if (x != minX && x != maxX && z != minZ && z != maxZ)
                        continue;
                    // Rows are checked first, so corner pieces face Down or Up and only the side
                    // columns face Left or Right; nodes are indexed z * width + x.
                    var tile = new FenceTile
                    {
                        Node = graph.nodes[z * graph.width + x],
                        Direction = z == minZ ? Direction.Down : z == maxZ ? Direction.Up : x == minX ? Direction.Left : Direction.Right,
                        Fence = fence
                    };
                    tile.go = new GameObject("Fence" + fence.FenceID + "." + fence.FenceTiles.Count);
                    // The object stays inactive while its FenceView is added and filled from the
                    // sprites, and it is turned on just before Set.
                    tile.go.SetActive(false);
                    tile.go.transform.SetParent(transform, false);
                    tile.go.transform.position = (Vector3) tile.Node.position;
                    tile.go.AddComponent<SpriteRenderer>();
                    tile.View = tile.go.AddComponent<FenceView>();
                    ContentFields.Apply(tile.View, sprites);
                    tile.View.Tile = tile;
                    tile.go.SetActive(true);
                    tile.View.Set();
                    // If a saved door index fails SetDoor, that piece shows as fence, but the
                    // saved index is left as it was.
                    if (fence.FenceTiles.Count != door || !tile.View.SetDoor())
                        tile.View.SetFence();
                    fence.FenceTiles.Add(tile);
                }
            }
            return fence;
        }

        /// <summary> A tap on a piece: it becomes the door, or a door becomes fence again </summary>
        public void OnClick(FenceView _view)
        {
            HouseFence fence = _view.Tile.Fence;
            int index = fence.FenceTiles.IndexOf(_view.Tile);
            int door = doors.GetOrDefault(fence.FenceID, -1);
            // A tap on the current door closes the fence, and -1 is stored for no door.
            if (door == index)
            {
                _view.SetFence();
                doors[fence.FenceID] = -1;
                Debug.Log("Fence " + fence.FenceID + ": closed");
                return;
            }

            // The bounds check guards against a saved index that is larger than the ring now laid.
            if (door >= 0 && door < fence.FenceTiles.Count)
                fence.FenceTiles[door].View.SetFence();
            // If the piece refuses to become a door, -1 is saved, so the fence has no door at all.
            doors[fence.FenceID] = _view.SetDoor() ? index : -1;
            Debug.Log("Fence " + fence.FenceID + ": door at piece " + doors[fence.FenceID]);
        }

        public override JsonObject Serialize()
        {
            var json = new JsonObject();
            // Fence ids become string keys here, and Deserialize turns them back with int.Parse.
            foreach (var pair in doors)
                json[pair.Key.ToString()] = pair.Value;
            return json;
        }

        public override void Deserialize(JsonObject _data)
        {
            // Clearing first means doors from an earlier load never linger, and null data leaves
            // every fence with no door.
            doors.Clear();
            if (_data == null)
                return;
            foreach (var pair in _data)
                doors[int.Parse(pair.Key)] = pair.Value.Cast(-1);
        }
    }
}

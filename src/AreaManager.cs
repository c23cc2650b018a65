using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The zones of the player's map (Content/areas.json). A locked zone next to an unlocked one can
/// be bought; the unlock state and running timers are saved with the profile. The manager also
/// places the switchers that follow a zone.
/// </summary>
public class AreaManager : PlayerStored
{
    public new const string NameShort = "ar";
    public new const string NameFull = "Areas";

    public static AreaManager instance { get; private set; }

    /// <summary> The rules of price, reward, unlock time and unlockability </summary>
    public static AreaController Controller { get; private set; }

    /// <summary> Every zone of the map </summary>
    public List<Area> AllAreas = new List<Area>();
    /// <summary> The zones in play (active) </summary>
    public List<Area> Areas = new List<Area>();
    /// <summary> The unlocked zones of Normal mode </summary>
    public List<Area> AreasUnlocked = new List<Area>();

    private readonly HashSet<int> usedIds = new HashSet<int>();

    /// <summary> The zone that holds the point, or null </summary>
    public static Area FindArea(Vector3 _position)
    {
        return instance == null ? null : instance.Areas.Find(_a => _a.IsInside(_position));
    }

    private void Awake()
    {
        instance = this;
        JsonObject content = Content.Read("areas");
        Controller = new AreaController(content);
        if (AstarPath.active == null)
        {
            JsonObject grid = content.Get("grid", new JsonObject());
            var astar = new GameObject("Pathfinding").AddComponent<AstarPath>();
            GridGraph graph = astar.astarData.gridGraph;
            graph.center = ContentFields.Vector(grid.Get<JsonArray>("center"));
            graph.SetDimensions(grid.Get("width", 64), grid.Get("depth", 64), grid.Get("nodeSize", 1f));
        }

        new GameObject("Highlight").AddComponent<AreaHighlight>().transform.SetParent(transform, false);
        AreaHighlight.instance.HideHighlight();

        foreach (JsonObject data in content.Get("areas", new JsonArray()))
            CreateArea(data);
        RefreshZones();
        foreach (JsonObject data in content.Get("switchers", new JsonArray()))
            CreateSwitcher(data);
    }

    /// <summary> Builds a zone as the scene would hold it: fields set, then woken up </summary>
    private void CreateArea(JsonObject _data)
    {
        JsonObject fields = _data.Get("fields", new JsonObject());
        var go = new GameObject("Area " + fields.Get("index", -1));
        go.SetActive(false);
        go.transform.SetParent(transform, false);
        go.transform.position = ContentFields.Vector(_data.Get<JsonArray>("position"));
        var tag = go.AddComponent<ZoneTag>();
        var area = go.AddComponent<Area>();
        ContentFields.Apply(area, fields);
        area.TagType = tag;

        var bounds = new Bounds(go.transform.position, area.Size);
        var nodes = new JsonArray();
        foreach (GridNode node in AstarPath.active.astarData.gridGraph.nodes)
        {
            if (bounds.Contains((Vector3) node.position))
                nodes.Add(node.NodeIndex);
        }
        ContentFields.Apply(area, new JsonObject {{"nodesSerialized", nodes}});
        usedIds.Add(fields.Get("index", -1));
        go.SetActive(true);
    }

    /// <summary> A scene object whose mode follows the zone: OFF while locked, ON when unlocked </summary>
    private void CreateSwitcher(JsonObject _data)
    {
        var go = new GameObject(_data.Get("name", "Switcher"));
        go.SetActive(false);
        go.transform.position = ContentFields.Vector(_data.Get<JsonArray>("position"));
        foreach (var mode in new[] {SwitchType.OFF, SwitchType.ON})
            new GameObject(mode.ToString()).transform.SetParent(go.transform, false);
        var switcher = go.AddComponent<EntityModeSwitcher>();
        var link = go.AddComponent<EntityModeSwitcherArea>();
        link.Switcher = switcher;
        link.Area = AllAreas.Find(_a => _a.Index == _data.Get("area", -1));
        link.Switcher.Mode = link.Area.Unlocked ? SwitchType.ON : SwitchType.OFF;
        go.SetActive(true);
    }

    /// <summary> The lowest zone index that no zone holds </summary>
    public int GetFreeID()
    {
        int id = 0;
        while (usedIds.Contains(id))
            id++;
        usedIds.Add(id);
        return id;
    }

    public void Remove(Area _area)
    {
        AllAreas.Remove(_area);
        Areas.Remove(_area);
        AreasUnlocked.Remove(_area);
        usedIds.Remove(_area.Index);
    }

    /// <summary> Collects the zones, links the neighbours and lays the borders and tags </summary>
    public void RefreshZones()
    {
        AllAreas = new List<Area>(GetComponentsInChildren<Area>(true));
        Areas = AllAreas.FindAll(_a => _a.gameObject.activeInHierarchy);
        foreach (Area area in AllAreas)
            area.FindNeighbours();
        foreach (Area area in Areas)
        {
            if (area.BorderType == null)
            {
                var border = new GameObject("Border");
                border.transform.SetParent(area.transform, false);
                area.BorderType = border.AddComponent<ZoneBorderElement>();
            }
            area.BorderType.Init(area);
            area.TagType.Init(area);
            if (area.Nodes != null)
                area.Apply(false);
        }
    }

    private void OnEnable()
    {
        Area.OnTimerEnd += OnTimerEnd;
        Player.OnLoaded += OnPlayerLoaded;
    }

    private void OnDisable()
    {
        Area.OnTimerEnd -= OnTimerEnd;
        Player.OnLoaded -= OnPlayerLoaded;
    }

    /// <summary> A finished (or sped up) timer completes the unlock and grants the reward </summary>
    private void OnTimerEnd(Area _area)
    {
        if (AllAreas.Contains(_area))
            _area.DoUnlock();
    }

    /// <summary> The entities exist now: each zone passes its state on to the objects it owns </summary>
    private void OnPlayerLoaded(Player _player, bool _firstLoad)
    {
        if (_player != Player)
            return;
        foreach (Area area in Areas)
        {
            // A timer that ran out while the game was closed: the unlock and its reward are due.
            if (!area.Unlocked && area.UnlockFinishTime > 0 && Clocks.time >= area.UnlockFinishTime)
                area.DoUnlock();
            area.Apply(false);
        }
    }

    #region Save / Load
    public override JsonObject Serialize()
    {
        var list = new JsonArray();
        foreach (Area area in AllAreas)
        {
            JsonObject data = area.Serialize();
            if (data != null)
                list.Add(data);
        }
        return new JsonObject {{"a", list}};
    }

    public override void BeforeDeserialize()
    {
        foreach (Area area in AllAreas)
            area.BeforeDeserialize();
    }

    /// <summary> Only zones with a saved entry load it; the others keep their defaults </summary>
    public override void Deserialize(JsonObject _data)
    {
        foreach (JsonObject data in _data != null ? _data.Get("a", new JsonArray()) : new JsonArray())
        {
            Area area = AllAreas.Find(_a => _a.Index == data.Get("i", -1));
            if (area != null)
                area.Deserialize(data);
        }
        foreach (Area area in Areas)
            area.Apply(false);
    }
    #endregion
}

/// <summary> The rules of buying a zone, from the zone's entry in Content/areas.json </summary>
public class AreaController
{
    public const string ErrorUnlocked = "area_unlocked";
    public const string ErrorBlocked = "area_blocked";
    public const string ErrorLevel = "area_level";
    public const string ErrorNeighbours = "area_neighbours";

    private readonly Dictionary<int, JsonObject> entries = new Dictionary<int, JsonObject>();

    public AreaController(JsonObject _content)
    {
        foreach (JsonObject data in _content.Get("areas", new JsonArray()))
            entries[data.Get("fields", new JsonObject()).Get("index", -1)] = data;
    }

    private List<Item> GetItems(Area _area, string _key, List<Item> _default)
    {
        JsonArray list = entries.GetOrDefault(_area.Index, null)?.Get<JsonArray>(_key);
        if (list == null)
            return _default ?? new List<Item>();
        var items = new List<Item>();
        foreach (JsonObject item in list)
            items.Add(new Item(item));
        return items;
    }

    /// <summary> The zone's price from the content, else _default, else nothing </summary>
    public List<Item> GetAreaPrice(Area _area, List<Item> _default)
    {
        return GetItems(_area, "price", _default);
    }

    /// <summary> The zone's reward from the content, else _default, else nothing </summary>
    public List<Item> GetAreaReward(Area _area, List<Item> _default)
    {
        return GetItems(_area, "reward", _default);
    }

    /// <summary> Seconds from payment to unlock: the content's time, else _default (0 or less unlocks at once) </summary>
    public int GetAreaUnlockTime(Area _area, int _default)
    {
        JsonObject entry = entries.GetOrDefault(_area.Index, null);
        return entry != null ? entry.Get("time", _default) : _default;
    }

    /// <summary>
    /// Null when the zone can be bought now, else the reason why not: it is open already, it is a
    /// blocker, the player's level is below the zone's, or it takes no taps (no unlocked
    /// neighbour and not EnabledForClick).
    /// </summary>
    public object GetAreaUnlockable(Area _area)
    {
        if (_area.Unlocked)
            return ErrorUnlocked;
        if (_area.Mode == Area.AreaMode.Blocker)
            return ErrorBlocked;
        if (Player.Current.level < _area.Level)
            return ErrorLevel;
        if (!_area.IsClickable)
            return ErrorNeighbours;
        return null;
    }
}

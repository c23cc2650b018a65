/*
 * Represents one purchasable map zone, a box centred on its transform with extent Size. Its unlock
 * state drives the clickability of this zone, its neighbours and its owned map entities, and also
 * the pathfinding node areas. DoUnlock pays the Price and then either unlocks at once or starts a
 * timer; a coroutine watches the timer, and a later DoUnlock call completes it. State changes flow
 * through Set, Apply and ApplyUnlockStatus, which raise OnUnlocked and the static
 * OnGlobalUnlocked; the static constructor hooks ReenableEntities to OnGlobalUnlocked. Saves go
 * through Serialize, and loads go through BeforeDeserialize and then Deserialize. In the editor,
 * Update snaps the box to the nav grid and OnEnable fixes indexes or recomputes neighbours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Candlelight;
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using I2.Loc;
using JetBrains.Annotations;
using Pathfinding;
using Transform = UnityEngine.Transform;

[ExecuteInEditMode]
[SelectionBase]
public class Area : MonoBehaviour
{
	//==========================================================
	// Enums
	//==========================================================
	public enum AreaMode
	{
		/// <summary>
		/// Only Normal zones are tracked in AreasUnlocked. Frozen zones also make their owned
		/// entities non-draggable whenever status is applied. Blocker zones get no neighbours, are
		/// skipped by GetNeighbours and draw no gizmo.
		/// </summary>
		Normal,
		Frozen,
		Blocker
	}

	//==========================================================
	// Inner Types
	//==========================================================
	public class NeightbourInfo
	{
		public Area Area;
		/// <summary>
		/// Overlap box between this zone and Area, as computed by GetNeighbours; GetFree cuts edge
		/// strips with it.
		/// </summary>
		public Bounds Bound;

		public NeightbourInfo(Area _area, Bounds _bound)
		{
			Area = _area;
			Bound = _bound;
		}
	}

	//==========================================================
	// Static Fields
	//==========================================================
	public static readonly Dictionary<ushort, Area> entity2area;
	/// <summary>
	/// OnTimerBegin fires when a future finish time is set. OnTimerEnd fires when the watcher sees
	/// the time pass or SpeedUp ends the timer. OnZoneUnlock fires when a purchase or a finished
	/// timer unlocks the zone.
	/// </summary>
	public static Action<Area> OnTimerBegin;
	public static Action<Area> OnTimerEnd;
	public static Action<Area> OnZoneUnlock;

	static Area()
	{
		// Filled from each zone's OwnedEntities in Awake and read by GetDefaultArea.
		entity2area = new Dictionary<ushort, Area>(200);
		// Every zone's status change, including relocks, reaches its owned entities through this
		// one subscription.
		OnGlobalUnlocked += ReenableEntities;
	}

	//==========================================================
	// Fields
	//==========================================================
	public AreaMode Mode;

	/// <summary>
	/// -1 means unassigned; the Index getter and editor OnEnable then request a free ID from
	/// AreaManager.
	/// </summary>
	[SerializeField] private int index = -1;

	[TooltipAttribute("Минимальный уровень для покупки")]
	public byte Level = 1;

	[TooltipAttribute("Если проставлена, то зона будет открыта по-умолчанию.")]
	public bool UnlockedByDefault;

	/// <summary>
	/// Raw duration handed to the controller by UnlockTime, whose result DoUnlock uses.
	/// </summary>
	[SerializeField] private int unlockTime = -1;
	[HideInInspector, TooltipAttribute("Группы, к которым относится территория")] public uint GroupMask = 1;

	[SerializeField, TooltipAttribute("Связанные зоны, которые не контактируют напрямую")]
	private Area[] CustomNeighbours = new Area[0];

	[TooltipAttribute("По зоне можно кликать, даже если соседи не открыты")]
	public bool EnabledForClick;

	public List<Area> Neighbours = new List<Area>(0);
	public ushort[] OwnedEntities = new ushort[0];
	public int OwnerIndex = -1;
	/// <summary>
	/// Indexes into the active grid graph's nodes array, resolved lazily by GetNodes on the first
	/// Set.
	/// </summary>
	[SerializeField] private int[] nodesSerialized = new int[0];
	/// <summary>
	/// Clocks.time at which the timer ends; zero or less means no timer.
	/// </summary>
	private long unlockFinishTime;
	private List<GridNode> nodes;

	[NonSerialized] public Transform Transform;
	public Vector3 Size;

	[UsedImplicitly]
	[SerializeField, PropertyBackingField("BorderType")]
	private ZoneBorderElement borderType;

	[UsedImplicitly, SerializeField, PropertyBackingField("FloorType")]
	private GameObject floorType;

	[UsedImplicitly]
	[SerializeField, PropertyBackingField("TagType")]
	private ZoneTag tagType;

	/// <summary>
	/// Last centre seen by editor Update, used to detect moves.
	/// </summary>
	private Vector3? PosPrev;

	public static AreaManager AreaManager
	{
		get { return global::AreaManager.instance; }
	}

	public event Action<bool> OnUnlocked;
	public static event Action<Area, bool> OnGlobalUnlocked;

	public int Index
	{
		get
		{
			// Reading Index on an unassigned zone permanently consumes a new ID from AreaManager.
			if (index == -1)
			{
				index = global::AreaManager.instance.GetFreeID();
			}

			return index;
		}
	}

	/// <summary>
	/// Price and Reward query the controller on each read; DoUnlock reads Price once before paying.
	/// </summary>
	public List<Item> Price => global::AreaManager.Controller.GetAreaPrice(this, null);
	public List<Item> Reward => global::AreaManager.Controller.GetAreaReward(this, null);
	
	public int UnlockTime => global::AreaManager.Controller.GetAreaUnlockTime(this, unlockTime);
	/// <summary>
	/// Duration recorded at purchase, saved under "tc" so it survives reloads.
	/// </summary>
	public int UnlockTimeCashed { get; private set; }

	//==========================================================
	// Methods
	//==========================================================
	public bool HaveError()
	{
		// Any non-null result from GetAreaUnlockable counts as an error.
		return global::AreaManager.Controller.GetAreaUnlockable(this) != null;
	}

	public bool EnabledForOpen
	{
		// Find yields the first unlocked neighbour or null, and Unity's Area-to-bool conversion
		// makes that true only when one exists.
		get { return !Unlocked && Neighbours.Find(_a => _a.Unlocked); }
	}

	public static Area GetDefaultArea(ushort _istanceId)
	{
		return entity2area.GetOrDefault(_istanceId, null);
	}

	public bool Unlocked { get; private set; }

	public long UnlockFinishTime
	{
		get { return unlockFinishTime; }
		set
		{
			unlockFinishTime = value;
			// A future time fires OnTimerBegin and starts a watcher; zero or a past time stops
			// every coroutine on this component.
			if (value > Clocks.time)
			{
				Extensions.Execute(OnTimerBegin, this);
				StartCoroutine(RWaitForTimer());
			}
			else
			{
				StopAllCoroutines();
			}
		}
	}

	[Obsolete("Use Price instead")]
	public List<Item> ItemPrice => Price;

	public int BasicPrice
	{
		get
		{
			int result = 0;
			foreach (Item item in Price)
			{
				// Example: items priced 10 x3 and 5 x1 give 35.
				result += item.Data.BasicPrice * (int)item.Count;
			}

			return result;
		}
	}

	public List<GridNode> Nodes
	{
		get { return nodes; }
	}

	public Vector3 Center
	{
		// Reads Transform, so Awake, OnEnable or Reset must have cached it first.
		get { return Transform.position; }
		set { Transform.position = value; }
	}

	public Bounds ZoneBorder
	{
		// Example: Size (4,1,6) at (10,0,10) spans x 8..12 and z 7..13.
		get { return new Bounds(Transform.position, Size); }
		set
		{
			Transform.position = value.center;
			Size = value.size;
		}
	}

	public float Space
	{
		// Footprint on the XZ plane; Size.y is ignored.
		get { return Size.z * Size.x; }
	}

	public bool IsClickable { get; private set; }

	public ZoneBorderElement BorderType
	{
		get { return borderType; }
		set
		{
			if (borderType != value)
			{
				borderType = value;
			}
			else
			{
				borderType = value;
			}
		}
	}

	public GameObject FloorType
	{
		get { return floorType; }
		set
		{
			if (floorType != value)
			{
				floorType = value;
			}
			else
			{
				floorType = value;
			}
		}
	}

	public ZoneTag TagType
	{
		get { return tagType; }
		set
		{
			if (floorType != value)
			{
				tagType = value;
			}
			else
			{
				tagType = value;
			}
		}
	}

	//==========================================================
	private void Awake()
	{
		Transform = transform;
		foreach (ushort entity in OwnedEntities)
		{
			entity2area.Replace(entity, this);
		}
	}

	static void ReenableEntities(Area _area, bool doUnlock)
	{
		EntitiesController entities = Player.Active.Entities;

		foreach (ushort entId in _area.OwnedEntities)
		{
			// IDs with no live entity are skipped.
			EntityBase ent = entities.GetEntityByID(entId);
			if (ent == null) continue;
			var mapData = ent.GetData<ComponentMapObjectData>();

			if (mapData != null)
			{
				mapData.IsClickableSet(_area, doUnlock, 1);
				// Applied on every status change, locked or unlocked.
				if (_area.Mode == AreaMode.Frozen) mapData.IsDraggable = false;
			}
		}
	}

	public bool DoUnlock()
	{
		if (Unlocked)
		{
			return false;
		}

		// A nonzero timer means the zone is already paid for, so this branch never charges again.
		// It unlocks only once Clocks.time reaches the finish time and otherwise returns false.
		if (UnlockFinishTime > 0)
		{
			if (Clocks.time >= UnlockFinishTime)
			{
				// Clearing the timer first stops the watcher and keeps Serialize from writing "t".
				UnlockFinishTime = 0;
				Set(true);
				ToggleHighlight(false);

				Player.Current.Items.AddItems(Reward, global::AreaManager.instance.gameObject, StatisticTag.SLOTBUY, ProcessMethod.NoCheck, DisplayType.Normal);
				PlayEffect();
				Extensions.Execute(OnZoneUnlock, this);
				return true;
			}

			return false;
		}

		List<Item> items = Price;
		// DoUnlock returns true once payment is requested; the unlock itself happens in this
		// callback.
		Payment.Pay(items, StatisticTag.AREA_BUY, () =>
		{
			int unlockTime = UnlockTime;
			//timer
			if (unlockTime > 0)
			{
				// Example: a duration of 3600 sets the finish time to now+3600 and leaves the zone
				// locked until a later DoUnlock.
				UnlockFinishTime = Clocks.time + UnlockTime;
				UnlockTimeCashed = unlockTime;
			}
			//unlock
			else
			{
				// Zero duration unlocks at once; unlike the timer path, no effect plays and the
				// event fires before the reward.
				UnlockFinishTime = 0;
				Set(true);
				ToggleHighlight(false);
				Extensions.Execute(OnZoneUnlock, this);
				Player.Current.Items.AddItems(Reward, global::AreaManager.instance.gameObject, StatisticTag.SLOTBUY, ProcessMethod.NoCheck, DisplayType.Normal);
			}
		}, null, global::AreaManager.instance.gameObject);

		return true;
	}

	public void Set(bool _unlocked, bool _applyColliders = true)
	{
		Unlocked = _unlocked;
		// Only the first Set resolves nodes and stamps the raw index field into them and
		// MapSimple, whatever the lock state.
		if (nodes == null)
		{
			GetNodes();
			ApplyNavArea(index);
		}

		// Passing false leaves IsClickable, AreasUnlocked and the unlock events untouched until
		// Apply runs.
		if (_applyColliders)
		{
			Apply(true);
		}
	}

	private IEnumerator RWaitForTimer()
	{
		// Waits one frame, then polls once a second; it only raises OnTimerEnd and does not
		// unlock.
		yield return null;
		var waiter = new WaitForSeconds(1);
		while (Clocks.time < UnlockFinishTime) yield return waiter;
		Extensions.Execute(OnTimerEnd, this);
	}

	public void SpeedUp()
	{
		if (UnlockFinishTime <= 0 || Clocks.time >= UnlockFinishTime)
		{
			return;
		}

		// The bank-currency cost depends on the remaining seconds.
		Item price = new Item(ItemDatabase.instance.bankCurrency, GamePricing.SpeedUpPrice(UnlockFinishTime - Clocks.time));
		if (!Player.Current.Items.RemoveItem(price, global::AreaManager.instance.gameObject, StatisticTag.AREA_SPEEDUP, DisplayType.Normal))
		{
			// Failed payment opens the bank page and leaves the timer running.
			UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, StatisticTag.RECIPE_SPEEDUP);
			return;
		}

		// The timer stays expired but nonzero, so the next DoUnlock completes the unlock and
		// grants the reward.
		UnlockFinishTime = Clocks.time;
		StopAllCoroutines();

		Extensions.Execute(OnTimerEnd, this);
	}

	public void ToggleHighlight(bool show)
	{
		if (show)
		{
			AreaHighlight.instance.ShowHighlight(this);
		}
		else
		{
			AreaHighlight.instance.HideHighlight();
		}
	}

	public void Apply(bool _recursive = true)
	{
		ApplyUnlockStatus();
		if (_recursive)
		{
			// Neighbours are refreshed because their EnabledForOpen reads this zone's state; this
			// goes one level deep only.
			foreach (Area neighbour in Neighbours)
			{
				neighbour.ApplyUnlockStatus();
			}
		}
	}

	void ApplyUnlockStatus()
	{
		// Example: a locked zone with EnabledForClick is clickable with no unlocked neighbour,
		// while an unlocked zone is never clickable.
		IsClickable = (!Unlocked && EnabledForClick) || EnabledForOpen;

		if (Mode == AreaMode.Normal)
		{
			if (Unlocked)
			{
				global::AreaManager.instance.AreasUnlocked.AddOnce(this);
			}
			else
			{
				global::AreaManager.instance.AreasUnlocked.Remove(this);
			}
		}

		// Events fire on every apply, including neighbour refreshes, even when the state is
		// unchanged.
		Extensions.Execute(OnUnlocked, Unlocked);
		Extensions.Execute(OnGlobalUnlocked, this, Unlocked);
	}


	public JsonObject Serialize()
	{
		if (UnlockedByDefault) return null;
		// Default-unlocked zones and locked zones without a timer write nothing. An unlocked zone
		// with index 5 writes {"i":5}; a timed zone also writes t and tc.
		if (!Unlocked && UnlockFinishTime <= 0) return null;
		JsonObject _data = new JsonObject();
		_data["i"] = Index;
		if (UnlockFinishTime > 0)
		{
			_data["t"] = UnlockFinishTime;
			_data["tc"] = UnlockTimeCashed;
		}

		return _data;
	}

	public void BeforeDeserialize()
	{
		// Resets every zone to its default state without applying; entries from the save are then
		// passed to Deserialize.
		UnlockFinishTime = 0;
		Set(UnlockedByDefault, false);
	}

	public void Deserialize(object _data)
	{
		JsonObject json = _data as JsonObject;
		// Input that is not a JsonObject gives no timer and therefore unlocks.
		UnlockFinishTime = json != null ? JSONHelper.Get<long>(json, "t", 0L) : 0;
		UnlockTimeCashed = json != null ? JSONHelper.Get<int>(json, "tc", 0) : 0;

		// An entry without a timer is an unlocked zone. A timer that expired while the game was
		// closed stays locked here, so that DoUnlock completes it on load with its reward and event.
		if (UnlockFinishTime <= 0)
		{
			Set(true, false);
		}
	}

	public void Deserialize()
	{
		// Unlocks without a timer and without Apply.
		UnlockFinishTime = 0;
		Set(true, false);
	}

	private void PlayEffect()
	{
		string particlePoolName = "particles";
		var pool = PoolManager.Pools[particlePoolName];
		// Spawns a pooled effect at the zone, plays all its particle systems and despawns it after
		// 4 seconds.
		Transform spawned = pool.Spawn("Puff");
		spawned.transform.position = transform.position;
		foreach (ParticleSystem particleSystem in spawned.GetComponentsInChildren<ParticleSystem>(true))
		{
			particleSystem.Play();
		}

		pool.Despawn(spawned, 4f);
	}

	void GetNodes()
	{
		AstarPath astar = AstarPath.active;
		// Needs an active AstarPath with a grid graph; each serialized index must exist in its
		// nodes array.
		GridGraph gridGraph = astar.astarData.gridGraph;

		nodes = new List<GridNode>(nodesSerialized.Length);
		foreach (int nodeIndex in nodesSerialized)
		{
			nodes.Add(gridGraph.nodes[nodeIndex]);
		}
	}

	void ApplyNavArea(int index)
	{
		foreach (GridNode node in nodes)
		{
			node.area = index;
		}

		// The parameter is the raw field passed by Set, so no ID is allocated here.
		MapSimple.Instance.AreaSet(this.ZoneBorder, index);
	}

	public bool IsInside(Vector3 _position)
	{
		return _position.IsInside(ZoneBorder);
	}

	public bool IsInside(Bounds _bounds)
	{
		// Shrinks the other box by 0.025 per side so that touching edges don't count. Example:
		// this zone spans x 0..4 and the other 4..6, which becomes 4.025..5.975, so there is no
		// overlap.
		return ZoneBorder.Intersects(new Bounds(_bounds.center, _bounds.size - Vector3.one * 0.05f));
	}

	//=====================================================================================
	// EDITOR ONLY
	//=====================================================================================
	void OnEnable()
	{
		Transform = transform;

		// Runs only in edit mode with a manager present.
		if (Application.isPlaying || AreaManager == null)
		{
			return;
		}

		// A duplicate or unset index gets a fresh ID and a manager refresh; otherwise only
		// neighbours are recomputed.
		if (index == -1 ||
			global::AreaManager.instance.AllAreas.Find(t => t != this && t.index == index))
		{
			index = global::AreaManager.instance.GetFreeID();
			global::AreaManager.instance.RefreshZones();
		}
		else
		{
			FindNeighbours();
		}
	}

	void Reset()
	{
		Transform = transform;
	}

	void OnDisable()
	{
		if (Application.isPlaying || AreaManager == null)
		{
			return;
		}
	}

	void OnDestroy()
	{
		if (AreaManager == null)
		{
			return;
		}

		// Unregisters this zone from the manager.
		AreaManager.Remove(this);
	}

	public void ResetIndex()
	{
		// Always allocates a new ID, even when one is already set.
		index = AreaManager.GetFreeID();
	}


	void Update()
	{
		if (Application.isPlaying)
		{
			return;
		}

		// Example: Size (3.6,2,4.2) becomes (4,1,4) before the centre is snapped.
		Size = new Vector3(Mathf.Round(Size.x), 1, Mathf.Round(Size.z));
		Center = Map.SnapToNavGrid(Center, Size);
		// The first frame only records the centre; later moves rerun OnEnable.
		if (!PosPrev.HasValue) PosPrev = Center;
		if (!PosPrev.HasValue || PosPrev != Center)
		{
			OnEnable();
		}

		PosPrev = Center;
	}

	public void FindNeighbours()
	{
		if (Mode == AreaMode.Blocker)
		{
			Neighbours = new List<Area>(0);
			return;
		}

		List<Area> allAreas = AreaManager.Areas;
		List<NeightbourInfo> neightbours = GetNeighbours(allAreas);
		// Overlapping zones come first. Custom links from every area are then added both ways with
		// AddOnce, but only one way when the target is outside the list.
		Neighbours = new List<Area>(neightbours.Count + CustomNeighbours.Length);

		foreach (NeightbourInfo info in neightbours)
		{
			Neighbours.Add(info.Area);
		}

		foreach (Area area in allAreas)
		{
			foreach (Area customNeighbour in area.CustomNeighbours)
			{
				area.Neighbours.AddOnce(customNeighbour);
				if (allAreas.Contains(customNeighbour))
				{
					customNeighbour.Neighbours.AddOnce(area);
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		if (Mode == AreaMode.Blocker)
		{
			return;
		}

		Color color = Mode == AreaMode.Blocker ? new Color(1, 0, 0, 0.8f) : new Color(0, 1, 0, 0.8f);

		Gizmos.color = new Color(color.r, color.g, color.b, 0.1f);
		Gizmos.DrawCube(Transform.position + Vector3.up * -0.1f, new Vector3(Size.x, 0, Size.z));
		Gizmos.color = color;
		Gizmos.DrawWireCube(Transform.position, new Vector3(Size.x, 0.2f, Size.z));
	}


	public List<NeightbourInfo> GetNeighbours(IList<Area> _areas)
	{
		List<NeightbourInfo> neightbours = new List<NeightbourInfo>();
		foreach (Area area in _areas)
		{
			if (area == this || area.Mode == AreaMode.Blocker) continue;
			Bounds? intersect = ZoneBorder.GetIntersect(area.ZoneBorder);
			if (intersect.HasValue)
			{
				// Contact at a single corner has zero x and z size and is skipped; edge contact
				// with one zero size is kept.
				if (Math.Abs(intersect.Value.size.x) < 0.001f && Math.Abs(intersect.Value.size.z) < 0.001f)
				{
					continue;
				}

				neightbours.Add(new NeightbourInfo(area, intersect.Value));
			}
		}

		return neightbours;
	}

	public List<Bounds> GetFree(List<NeightbourInfo> _nbrs)
	{
		Vector3 center = Center;
		// Four zero-thickness strips along the edges. Example: Size (4,1,6) at the origin gives a
		// right strip centred at (2,0,0) with size (0,0,6).
		List<Bounds> allBounds = new List<Bounds>
		{
			new Bounds(center + Vector3.Scale(Size, Vector3.right * 0.5f), Vector3.Scale(Size, Vector3.forward)),
			new Bounds(center + Vector3.Scale(Size, Vector3.left * 0.5f), Vector3.Scale(Size, Vector3.forward)),
			new Bounds(center + Vector3.Scale(Size, Vector3.forward * 0.5f), Vector3.Scale(Size, Vector3.right)),
			new Bounds(center + Vector3.Scale(Size, Vector3.back * 0.5f), Vector3.Scale(Size, Vector3.right))
		};

		foreach (NeightbourInfo nbr in _nbrs)
		{
			// Iterating backwards keeps the unvisited indexes stable. Each overlapped strip is
			// replaced by its parts before and after the overlap, which are not revisited for the
			// same neighbour.
			for (int i = allBounds.Count - 1; i >= 0; i--)
			{
				Bounds bound = allBounds[i];
				Bounds? bInter = nbr.Bound.GetIntersect(bound);
				if (!bInter.HasValue)
				{
					continue;
				}

				allBounds.RemoveAt(i);
				Bounds newBounds;
				Bounds newBounds2;

				newBounds = new Bounds();
				newBounds2 = new Bounds();

				if (bInter.Value.size.x > bInter.Value.size.z)
				{
					newBounds.min = bound.min;
					newBounds.max = bInter.Value.min;

					newBounds2.min = bInter.Value.max;
					newBounds2.max = bound.max;
				}
				else
				{
					newBounds.min = bound.min;
					newBounds.max = bInter.Value.min;

					newBounds2.min = bInter.Value.max;
					newBounds2.max = bound.max;
				}

				allBounds.Add(newBounds);
				allBounds.Add(newBounds2);

				// Gives up with null if a strip index exceeds 100.
				if (i > 100)
				{
					Debug.LogError("INFINITE LOOP ERROR!");
					return null;
				}
			}
		}

		return allBounds;
	}

	void DrawIntersect(Area _area)
	{
		if (_area == this)
		{
			return;
		}

		Bounds bOther = _area.ZoneBorder;
		Bounds? intersect = ZoneBorder.GetIntersect(bOther);
		if (!intersect.HasValue)
		{
			return;
		}

		// An overlap with area is drawn red, and edge or corner contact translucent blue.
		if (intersect.Value.size.x > 0 && intersect.Value.size.z > 0)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawCube(intersect.Value.center, intersect.Value.size.SetY(1));
		}
		else
		{
			Gizmos.color = new Color(0, 0, 1, 0.5f);
			Gizmos.DrawCube(intersect.Value.center, intersect.Value.size.SetY(1));
		}
	}

	public static Area Create()
	{
		// Returns null without a manager; naming the object reads Index, which allocates an ID.
		if (AreaManager == null)
		{
			return null;
		}

		GameObject _go = new GameObject();
		Area _area = _go.AddComponent<Area>();
		_go.name = "Area " + _area.Index;
		return _area;
	}
}

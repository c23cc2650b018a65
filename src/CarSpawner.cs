/*
 * Keeps a level-capped number of pooled town cars on the road. Visibility events fill Targets with
 * views whose category is in PossibleTargets, and each spawn needs one such target, picked at
 * random. The car starts at a given point or InPoint and is routed from the road point nearest
 * that target toward OutPoint. Enabling the spawner or a player load runs an opening burst plus
 * the Respanwer loop, which adds cars until CommonCount reaches CurrentCount. A stopped car
 * returns to the Mobs pool and restarts the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using Mimenia.SDK;

public class CarSpawner : MonoBehaviour
{
    [SerializeField]
    private CarLevelSettings[] Settings;

    public int UnitsOnStart = 2;

    [System.NonSerialized]
    public List<Unit> Existing;

    public TownUnit[] Cars = new TownUnit[0];

    public EntityCategory[] PossibleTargets = new EntityCategory[0];

    private Coroutine routine;
    private bool isEnabled = true;
    private System.Action<Player, bool> onBeforeLoad;

    [VectorPositioner]
    public Vector3 InPoint;
    [VectorPositioner]
    public Vector3 OutPoint;

    public static CarSpawner Instance;

    [System.NonSerialized]
    public List<EntityView> Targets = new List<EntityView>();

    public int CommonCount
    {
        get
        {
            return Existing.Count;
        }
    }
    /// <summary>
    /// Scans Settings from the last entry and returns MaxUnits of the first one whose Level the
    /// player has reached, so entries must be in ascending Level order; with rows (1, 2) and (5,
    /// 4), level 6 gives 4, level 3 gives 2, and a level below every row or an empty array gives 1.
    /// </summary>
    public int CurrentCount
    {
        get
        {
            for (int _i = Settings.Length - 1; _i >= 0; _i--)
            {
                if (Player.Current.level >= Settings[_i].Level)
                {
                    return Settings[_i].MaxUnits;
                }
            }

            return 1;
        }
    }

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            // Repeated assignments are ignored, so enabling twice cannot start a second opening
            // burst.
            if (isEnabled == value) return;

            isEnabled = value;

            if (!isEnabled)
            {
                Clear();
            }
            else
            {
                StartCoroutine(InitCarSpawn());
                Respawn();
            }
        }
    }

    private void Awake()
    {
        Instance = this;
        Existing = new List<Unit>(CurrentCount);

        EntityBase.OnEntityVisibility += OnVisible;
        // The lambda is kept in a field so OnDestroy can remove the same delegate; stale targets
        // are dropped before each load.
        Player.OnBeforeLoad += onBeforeLoad = (_player, _firstLoad) => { Targets.Clear(); };
        Player.OnAfterLoaded += OnLoad;
    }

    private void OnDestroy()
    {
        EntityBase.OnEntityVisibility -= OnVisible;
        Player.OnBeforeLoad -= onBeforeLoad;
        Player.OnAfterLoaded -= OnLoad;
    }

    private void Clear()
    {
        // Stops InitCarSpawn and Respanwer; routine must be reset as well, or Respawn would never
        // start a new loop.
        StopAllCoroutines();
        routine = null;

        // Despawn unhooks OnStop before pooling but leaves the list alone, hence the Clear
        // afterwards.
        for (int _index = Existing.Count - 1; _index >= 0; --_index)
        {
            Despawn(Existing[_index]);
        }
        Existing.Clear();
    }

    private void OnLoad(Player _player, bool _firstLoad)
    {
        Clear();
        Existing = new List<Unit>(CurrentCount + 5);
        // A disabled spawner starts its cars when it is enabled again.
        if (!isEnabled)
            return;

        StartCoroutine(InitCarSpawn());
        Respawn();
    }

    private IEnumerator InitCarSpawn()
    {
        var points = TheRoad.Instance.Points.Values.ToArray();
        yield return new WaitForSeconds(1f);

        // Makes UnitsOnStart attempts 2 seconds apart, the first 1 second in; each may do nothing
        // when the cap is reached or no target is visible.
        for (int i = UnitsOnStart - 1; i >= 0; i--)
        {
            SpawnUnit(points.GetRandom().PointToWorld3D);
            yield return new WaitForSeconds(2f);
        }
    }

    private TownUnit GetRandomPrefab()
    {
        return Cars.GetRandom<TownUnit>();
    }

    private void Respawn()
    {
        // The null check keeps a single Respanwer running, and Unity cannot start a coroutine on
        // an inactive object.
        if (routine == null && gameObject != null && gameObject.activeInHierarchy)
            routine = StartCoroutine(Respanwer());
    }

    private void OnVisible(EntityView _entityView, bool _isVisible)
    {
        if (PossibleTargets.IndexOf(_entityView.Entity.EntityData.Category) < 0)
        {
            return;
        }

        if (_isVisible) Targets.Add(_entityView);
        else Targets.Remove(_entityView);
    }

    [System.Serializable]
    private class CarLevelSettings
    {
        public int Level;
        public int MaxUnits;

        public CarLevelSettings(int _level, int _maxUnits)
        {
            Level = _level;
            MaxUnits = _maxUnits;
        }
    }

    private void SpawnUnit(Vector3? _position = null)
    {
        if (CommonCount >= CurrentCount)
        {
            return;
        }

        var targetView = Targets.GetRandom();
        if (targetView == null)
        {
            return;
        }

        var prefab = GetRandomPrefab();
        if (prefab != null)
        {
            var instance = Spawn(prefab);
            Existing.Add(instance);
            instance.OnStop += OnStop;
            instance.transform.position = _position != null ? (Vector3)_position : InPoint;

            // The target's position is snapped to the nearest grid-graph node, then to the nearest
            // road point, and that point and OutPoint are handed to Move.
            var gg = AstarPath.active.astarData.gridGraph;
            var pontStart = TheRoad.GetNearestRoadPoint(gg.GetNearest(targetView.Transform.position).node);

            instance.Move(pontStart, OutPoint);
        }
    }

    private IEnumerator Respanwer()
    {
        yield return new WaitForSeconds(1f);

        while (true)
        {
            if (CommonCount >= CurrentCount)
            {
                // Clearing routine on reaching the cap lets OnStop restart the loop once a car
                // leaves.
                routine = null;
                yield break;
            }

            SpawnUnit();

            yield return new WaitForSeconds(Random.Range(20f, 50f));
        }
    }

    private void OnStop(Unit _townUnit)
    {
        // Unity's overloaded equality makes this true once the spawner is destroyed, so late
        // callbacks from surviving cars are ignored.
        if (this == null)
        {
            return;
        }

        Despawn(_townUnit);

        Existing.Remove(_townUnit);

        if (_townUnit != null)
        {
            Respawn();
        }
    }

    private TownUnit Spawn(TownUnit _prefab)
    {
        SpawnPool _pool;
        const string POOL_NAME = "Mobs";

        if (!PoolManager.Pools.TryGetValue(POOL_NAME, out _pool))
        {
            _pool = PoolManager.Pools.Create(POOL_NAME);
        }

        PrefabPool _prefabPool;
        if (!_pool.prefabPools.TryGetValue(_prefab.name, out _prefabPool))
        {
            _prefabPool = new PrefabPool(_prefab.transform)
            {
                preloadAmount = 1
            };
            _pool.CreatePrefabPool(_prefabPool);
        }

        Transform _instance = _prefabPool.SpawnInstance(Vector3.zero, Quaternion.identity);
        TownUnit _comp = _instance.GetComponent<TownUnit>();

        _comp.InitManual();

        return _comp;
    }

    private void Despawn(Unit _instance)
    {
        _instance.OnStop -= OnStop;

        if (PoolManager.Pools.ContainsKey("Mobs"))
            PoolManager.Pools["Mobs"].Despawn(_instance.transform);
        else
            Destroy(_instance.gameObject);
    }
}

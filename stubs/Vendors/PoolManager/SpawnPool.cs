// Stand-in for Path-o-logical's PoolManager (global namespace as src/ uses it): PoolManager.Pools,
// SpawnPool and PrefabPool. Spawn reactivates a despawned instance of the prefab or instantiates a
// new one; Despawn deactivates an instance and keeps it for reuse. Instances receive OnSpawned(pool)
// and OnDespawned() on their scripts when such methods exist. A prefab name the pool does not know
// gets a blank placeholder prefab, and a pool name never created is created on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PoolManager
{
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public sealed class SpawnPoolsDict
{
    private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

    /// <summary>The pool of that name; a new one, on a new root object named "{name}Pool", when there is none.</summary>
    public SpawnPool this[string _poolName]
    {
        get
        {
            // A pool whose object was destroyed counts as gone.
            if (pools.TryGetValue(_poolName, out var pool) && pool != null) return pool;
            pool = new GameObject(_poolName + "Pool").AddComponent<SpawnPool>();
            pool.poolName = _poolName;
            pools[_poolName] = pool;
            return pool;
        }
    }

    internal void Remove(SpawnPool _pool)
    {
        if (_pool.poolName != null && pools.TryGetValue(_pool.poolName, out var known) && ReferenceEquals(known, _pool))
            pools.Remove(_pool.poolName);
    }
}

public class SpawnPool : MonoBehaviour
{
    public string poolName;

    /// <summary>The pool's prefab pools by prefab name.</summary>
    public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

    public void CreatePrefabPool(PrefabPool _prefabPool)
    {
        _prefabPool.spawnPool = this;
        prefabPools[_prefabPool.prefab.name] = _prefabPool;
    }

    public Transform Spawn(string _prefabName)
    {
        if (!prefabPools.TryGetValue(_prefabName, out var prefabPool))
        {
            var placeholder = new GameObject(_prefabName);
            placeholder.SetActive(false);
            placeholder.transform.SetParent(transform, false);
            prefabPool = new PrefabPool(placeholder.transform);
            CreatePrefabPool(prefabPool);
        }

        return prefabPool.SpawnInstance(prefabPool.prefab.position, prefabPool.prefab.rotation);
    }

    public void Despawn(Transform _instance)
    {
        Despawn(_instance, transform);
    }

    public void Despawn(Transform _instance, Transform _parent)
    {
        if (_instance == null) return;
        foreach (var prefabPool in prefabPools.Values)
        {
            if (prefabPool.DespawnInstance(_instance, _parent)) return;
        }

        // Not one of this pool's instances: it has nowhere to go back to.
        Destroy(_instance.gameObject);
    }

    public void Despawn(Transform _instance, float _seconds)
    {
        StartCoroutine(DespawnLater(_instance, _seconds));
    }

    private IEnumerator DespawnLater(Transform _instance, float _seconds)
    {
        yield return new WaitForSeconds(_seconds);
        Despawn(_instance);
    }

    private void OnDestroy()
    {
        PoolManager.Pools.Remove(this);
    }

    /// <summary>Calls a method by name on every script of the instance and its children, if they have it.</summary>
    internal static void Message(Transform _instance, string _method, SpawnPool _pool)
    {
        foreach (var script in _instance.GetComponentsInChildren<MonoBehaviour>(true))
        {
            for (var type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    m => m.Name == _method && m.GetParameters().Length <= 1);
                if (method == null) continue;
                var args = method.GetParameters().Length == 1 ? new object[] { _pool } : null;
                try
                {
                    method.Invoke(script, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }

                break;
            }
        }
    }
}

public class PrefabPool
{
    public Transform prefab;

    internal SpawnPool spawnPool;

    private readonly List<Transform> spawned = new List<Transform>();
    private readonly List<Transform> despawned = new List<Transform>();

    public PrefabPool(Transform _prefab)
    {
        prefab = _prefab;
    }

    public Transform SpawnInstance(Vector3 _position, Quaternion _rotation)
    {
        despawned.RemoveAll(t => t == null);
        Transform instance;
        if (despawned.Count > 0)
        {
            instance = despawned[0];
            despawned.RemoveAt(0);
        }
        else
        {
            instance = Instantiate();
        }

        spawned.Add(instance);
        instance.SetParent(spawnPool != null ? spawnPool.transform : null, false);
        instance.position = _position;
        instance.rotation = _rotation;
        instance.gameObject.SetActive(true);
        SpawnPool.Message(instance, "OnSpawned", spawnPool);
        return instance;
    }

    internal bool DespawnInstance(Transform _instance, Transform _parent)
    {
        if (despawned.Contains(_instance)) return true;
        if (!spawned.Remove(_instance)) return false;

        SpawnPool.Message(_instance, "OnDespawned", spawnPool);
        _instance.gameObject.SetActive(false);
        _instance.SetParent(_parent, false);
        despawned.Add(_instance);
        return true;
    }

    private Transform Instantiate()
    {
        var instance = Object.Instantiate(prefab.gameObject).transform;
        instance.name = prefab.name + (spawned.Count + despawned.Count + 1).ToString("000");
        return instance;
    }
}

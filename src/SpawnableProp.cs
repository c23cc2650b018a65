/*
 * Base for pooled props: it caches its own transform and game object, stores the pool given in
 * OnSpawned, and on Despawn fires a one-shot callback before returning itself to that pool.
 * ExpireRoutine despawns after DurationRoutine, which subclasses can override to wait longer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnableProp : MonoBehaviour
{
    public delegate void EventHandler();

    protected SpawnPool pool;
    protected Transform transform;
    protected GameObject gameObject;

    public EventHandler onDespawn;


    protected virtual void Awake()
    {
        transform = base.transform;
        gameObject = base.gameObject;
    }


    protected virtual void OnSpawned(SpawnPool pool)
    {
        this.pool = pool;
    }


    protected virtual void OnDespawned()
    {
    }


    public virtual void Despawn()
    {
        if (onDespawn != null)
        {
            onDespawn();

            // Cleared after firing so a reused instance does not call the previous spawner's
            // handler.
            onDespawn = null;
        }

        pool.Despawn(transform, this.pool.transform);
    }


    protected virtual IEnumerator ExpireRoutine()
    {
        yield return StartCoroutine(DurationRoutine());

        Despawn();
    }


    protected virtual IEnumerator DurationRoutine()
    {
        yield return null;
    }
}

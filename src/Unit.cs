using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// A walker on the map: it goes round a path, or wanders from one random point of a box to the
/// next, and can stop or pause. Without local avoidance it keeps its own distance from the others.
/// </summary>
public class Unit : MonoBehaviour
{
    /// <summary> Units per second </summary>
    public float Speed = 1f;
    public UnitAppearance appearance;
    /// <summary> Made into the appearance when none is set </summary>
    public UnitAppearance appearancePrefab;
    /// <summary> The pathfinding's local avoidance steers it; otherwise it keeps away from GetOthers itself </summary>
    protected bool UseRVO = true;

    public event Action<Unit> OnStop;

    public bool IsMoving { get; private set; }
    public Transform appearanceNode => appearance != null ? appearance.transform : transform;
    /// <summary> The entity view the unit walks for </summary>
    protected EntityView View => GetComponentInParent<EntityView>();

    private IList<Vector3> path;
    private int pathIndex;
    private Vector3 boxCenter;
    private Vector2 boxSize;
    private Vector3 destination;
    private float pausedUntil;

    protected virtual void Awake()
    {
        if (appearance == null)
            appearance = GetComponentInChildren<UnitAppearance>(true);
    }

    protected void SetupAppearance()
    {
        appearance = Instantiate(appearancePrefab);
        appearance.transform.SetParent(transform, false);
    }

    /// <summary> Goes round the points of the path, in world coordinates </summary>
    public void MoveAround(IList<Vector3> _path)
    {
        path = _path;
        pathIndex = 0;
        Walk(path[0]);
    }

    /// <summary> Wanders in the box of _size (x and z) about _center </summary>
    public void MoveAroundGlobal(Vector3 _center, Vector2 _size)
    {
        path = null;
        boxCenter = _center;
        boxSize = _size;
        Walk(RandomPoint());
    }

    public void StopWalking()
    {
        if (!IsMoving)
            return;
        IsMoving = false;
        if (appearance != null)
            appearance.OnStop();
        OnStop.Execute(this);
    }

    /// <summary> Stands still for _seconds, then walks on </summary>
    public void Pause(float _seconds)
    {
        pausedUntil = Time.time + _seconds;
    }

    protected virtual float GetHalfSize()
    {
        return 0.5f;
    }

    protected virtual float GetSpeed()
    {
        return Speed;
    }

    protected virtual List<Unit> GetOthers()
    {
        return new List<Unit>();
    }

    private Vector3 RandomPoint()
    {
        float half = GetHalfSize();
        float x = Mathf.Max(0f, boxSize.x * 0.5f - half), z = Mathf.Max(0f, boxSize.y * 0.5f - half);
        return new Vector3(boxCenter.x + UnityEngine.Random.Range(-x, x), transform.position.y, boxCenter.z + UnityEngine.Random.Range(-z, z));
    }

    private void Walk(Vector3 _destination)
    {
        destination = _destination;
        IsMoving = true;
        if (appearance != null)
            appearance.OnWalk();
    }

    private void Update()
    {
        if (!IsMoving || Time.time < pausedUntil)
            return;
        if (pausedUntil > 0f)
        {
            // The pause is over: the unit walks on, and so does its appearance
            pausedUntil = 0f;
            if (appearance != null)
                appearance.OnWalk();
        }
        Vector3 way = destination - transform.position;
        float step = GetSpeed() * Time.deltaTime;
        Vector3 position = way.magnitude <= step ? destination : transform.position + way * (step / way.magnitude);
        if (!UseRVO)
            position += KeepDistance(position);
        transform.position = position;
        if ((destination - transform.position).sqrMagnitude > 0.0001f)
            return;
        if (path != null)
        {
            pathIndex = (pathIndex + 1) % path.Count;
            destination = path[pathIndex];
        }
        else
            destination = RandomPoint();
    }

    /// <summary> The push away from the other units that stand closer than both half sizes </summary>
    private Vector3 KeepDistance(Vector3 _position)
    {
        Vector3 push = Vector3.zero;
        float size = GetHalfSize() * 2f;
        foreach (var other in GetOthers())
        {
            if (other == null || other == this)
                continue;
            Vector3 away = _position - other.transform.position;
            away.y = 0f;
            float distance = away.magnitude;
            if (distance > 0.0001f && distance < size)
                push += away / distance * (size - distance) * 0.5f;
        }
        return push;
    }
}

/// <summary> The look of a unit: its animator follows walking and standing, and its scaling node takes squashes </summary>
public class UnitAppearance : MonoBehaviour
{
    public Transform ScalingNode;

    private Animator animator;

    private void Awake()
    {
        if (ScalingNode == null)
            ScalingNode = transform;
        animator = GetComponentInChildren<Animator>(true);
    }

    public void OnWalk()
    {
        Play("Walk");
    }

    public void OnStop()
    {
        Play("Idle");
    }

    public void OnPause()
    {
        Play("Idle");
    }

    private void Play(string _state)
    {
        if (animator != null)
            animator.Play(_state);
    }
}

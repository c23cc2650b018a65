using System;
using System.Collections;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Something that comes along its path to a stop and leaves by it again: a summon flies the path
/// forward to the stop, where the vehicle is available, and a send flies it back out. Standing, it
/// wiggles; flying, it tilts towards where it goes.
/// </summary>
public class Vehicle : MonoBehaviour
{
    [SerializeField] protected PathData path = new PathData();
    public float speed = 5;
    [SerializeField] private float wiggleHeight = 0.1f;
    [SerializeField] private float wiggleRate = 0.5f;
    [SerializeField] private float tiltAngle = 10;

    protected Collider collider;

    /// <summary> It stands at the stop </summary>
    public bool available;
    /// <summary> It flies out (or has flown out) </summary>
    public bool IsGoingBack;
    /// <summary> It flies the path from the stop to the far end </summary>
    public bool IsPathReversed;
    /// <summary> When it is due back; until then it appears away </summary>
    public long ReturnTime;

    public virtual bool unlocked => true;

    private Action onReturn;
    private Coroutine flight;
    private bool wiggle, tilt;
    private Vector3 wiggleOffset, heading;

    protected virtual void Awake()
    {
        collider = GetComponent<Collider>() ?? gameObject.AddComponent<BoxCollider>();
    }

    /// <summary> A vehicle that is not flying appears at the stop, or away at the path's start while it is due back or locked </summary>
    protected virtual void Start()
    {
        if (flight != null || path.nodes.Count == 0)
            return;
        available = unlocked && ReturnTime <= Clocks.time;
        transform.position = path.nodes[available ? path.nodes.Count - 1 : 0].position;
        collider.enabled = available;
        ToggleWiggle(available);
    }

    /// <summary> Flies to the stop; _onReturn runs on arrival </summary>
    public void Summon(Action _onReturn = null)
    {
        onReturn = _onReturn;
        IsGoingBack = false;
        IsPathReversed = false;
        Fly();
    }

    /// <summary> Flies away from the stop </summary>
    public void Send()
    {
        IsGoingBack = true;
        IsPathReversed = true;
        Fly();
    }

    /// <summary> Hands the arrival to whoever summoned the vehicle </summary>
    protected void OnReturn()
    {
        var action = onReturn;
        onReturn = null;
        action.Execute();
    }

    protected virtual void PathBegin(PathData _data)
    {
        available = false;
        collider.enabled = false;
        ToggleTilt(true);
    }

    protected virtual void PathDone(PathData _data)
    {
        ToggleTilt(false);
        available = !IsGoingBack;
        IsGoingBack = false;
        IsPathReversed = false;
        collider.enabled = available;
        if (available)
            OnReturn();
    }

    /// <summary> Standing, it bobs up and down; off, it settles where it is </summary>
    public void ToggleWiggle(bool _on)
    {
        wiggle = _on;
        transform.position -= wiggleOffset;
        wiggleOffset = Vector3.zero;
    }

    /// <summary> It leans towards its heading; off, it stands upright </summary>
    public void ToggleTilt(bool _on)
    {
        tilt = _on;
        transform.rotation = Quaternion.identity;
    }

    private void Fly()
    {
        if (flight != null)
            StopCoroutine(flight);
        flight = StartCoroutine(Flight());
    }

    private IEnumerator Flight()
    {
        PathBegin(path);
        int count = path.nodes.Count;
        for (int i = 0; i < count; i++)
        {
            Vector3 target = path.nodes[IsPathReversed ? count - 1 - i : i].position;
            while (true)
            {
                Vector3 delta = target - transform.position;
                float step = speed * Time.deltaTime;
                if (delta.magnitude <= step)
                {
                    transform.position = target;
                    break;
                }
                heading = delta / delta.magnitude;
                transform.position += heading * step;
                yield return null;
            }
        }
        heading = Vector3.zero;
        flight = null;
        PathDone(path);
    }

    protected virtual void Update()
    {
        if (wiggle && flight == null)
        {
            var offset = Vector3.up * (wiggleHeight * (float) Math.Sin(Time.time * wiggleRate * 2 * Math.PI));
            transform.position += offset - wiggleOffset;
            wiggleOffset = offset;
        }
        if (tilt)
            transform.rotation = Quaternion.Euler(0, 0, -heading.x * tiltAngle);
    }
}

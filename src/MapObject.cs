using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> The view of an entity as an object on the map: it takes taps and drops, and can be dragged </summary>
public class MapObject : MonoBehaviour, IClickable, IDropTarget, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ComponentMapObjectData Data;

    public BoxCollider Collider { get; private set; }
    /// <summary> Where the bubbles over the object hang </summary>
    public Transform BubbleNode { get; private set; }

    public Vector3 MapSize => Data != null ? Data.MapSize : Collider.size;

    private void Awake()
    {
        Collider = GetComponent<BoxCollider>() ?? gameObject.AddComponent<BoxCollider>();
        BubbleNode = new GameObject("BubbleNode").transform;
        BubbleNode.SetParent(transform, false);
    }

    private void Start()
    {
        ResetCollider();
    }

    /// <summary> Fits the collider and the bubble node to the map size </summary>
    public void ResetCollider()
    {
        Collider.size = MapSize;
        BubbleNode.localPosition = Vector3.up * MapSize.y;
    }

    private Action onDrop;
    private Action onCancel;
    private bool isDragging;

    /// <summary> The object follows the pointer until the drag ends: on an available node _onDrop is called, else _onCancel </summary>
    public void StartDrag(Action _onDrop, Action _onCancel)
    {
        onDrop = _onDrop;
        onCancel = _onCancel;
        isDragging = true;
        FollowPointer();
    }

    /// <summary> A draggable object is moved by the player: it stays where it is dropped, or goes back </summary>
    public void OnBeginDrag(PointerEventData _eventData)
    {
        if (isDragging || Data == null || !Data.IsDraggable)
            return;
        Vector3 start = transform.position;
        StartDrag(() => Data.Entity.ViewObjectPosition = transform.position, () => transform.position = start);
    }

    public void OnDrag(PointerEventData _eventData)
    {
        if (isDragging)
            FollowPointer();
    }

    public void OnEndDrag(PointerEventData _eventData)
    {
        if (!isDragging)
            return;
        isDragging = false;
        FollowPointer();
        var node = AstarPath.active.astarData.gridGraph.GetNearest(transform.position).node;
        bool available = Data.IsNodeAvailable == null || Data.IsNodeAvailable(node, Data.Entity.EntityData, this);
        (available ? onDrop : onCancel).Execute();
    }

    /// <summary> Puts the object onto the grid under the pointer (the camera shows the map as it is on the screen) </summary>
    private void FollowPointer()
    {
        transform.position = Map.SnapToNavGrid(Input.mousePosition, MapSize);
    }

    public void OnTap()
    {
        if (Data != null)
            Data.OnObjectSelect();
    }

    public GameObject GetTarget()
    {
        return gameObject;
    }

    public Animator GetAnimator()
    {
        return GetComponentInChildren<Animator>();
    }

    public string GetAnimatorDropTriggerName()
    {
        return Data != null ? Data.Entity.GetSettings<ComponentMapObjectSettings>().DropTrigger : null;
    }
}

/*
 * Counts how many child items are cleared during one clearing session and decides at the end
 * whether the whole object disappears. ClearingBegin subscribes to each item's state changes and
 * re-arms its collider and life. OnStateChanged counts items crossing into or out of the cleared
 * range and calls ClearingEnd itself once every item is cleared. ClearingEnd compares the cleared
 * fraction with ClearThreshold, unsubscribes, forces each item to Cleared or Uncleared, and raises
 * OnClearEnd with the result.
 */
using System;
using UnityEngine;
using Mimenia.SDK.Entities;

[DisallowMultipleComponent]
public class ClearableObject : MonoBehaviour, IEntityView
{
    private int clearedItems = 0;
    [NonSerialized]
    public EntityBase Owner;

    public ClearableObjectItem[] Items = new ClearableObjectItem[0];

    [Range(0, 1)]
    public float ClearThreshold = 0.9f;

    /// <summary>
    /// With no items this is 0 divided by 0, which gives NaN, and NaN fails every comparison below.
    /// </summary>
    public float Progress { get { return (float)clearedItems / Items.Length; } }

    public event Action<bool> OnClearEnd;

    public virtual void ClearingBegin()
    {
        clearedItems = 0;
        for (int i = Items.Length - 1; i >= 0; i--)
        {
            Items[i].OnStateChanged += OnStateChanged;
            Items[i].Collider.enabled = true;
            Items[i].Life = 1f;
        }
    }

    public virtual bool ClearingEnd()
    {
        // Example: 9 of 10 items cleared gives 0.9, which meets the default threshold of 0.9.
        bool disappear = Progress >= ClearThreshold;

        clearedItems = 0;

        for (int i = Items.Length - 1; i >= 0; i--)
        {
            ClearableObjectItem item = Items[i];
            item.OnStateChanged -= OnStateChanged;
            item.Collider.enabled = false;

            item.State = disappear ? ClearableObjectItem.ClearState.Cleared : ClearableObjectItem.ClearState.Uncleared;
            Items[i].Life = disappear ? 0f : 1f;
        }

        OnClearEnd.Execute(disappear);

        return disappear;
    }

    private void Awake()
    {
        for (int i = Items.Length - 1; i >= 0; i--)
            Items[i].Owner = this;
    }

    private void OnStateChanged(ClearableObjectItem _item, ClearableObjectItem.ClearState _previousState, ClearableObjectItem.ClearState _clearState)
    {
        // ClearingEnd and Cleared both count as cleared, so only a move across that boundary
        // changes the count.
        bool previouslyCleared = _previousState >= ClearableObjectItem.ClearState.ClearingEnd;
        bool clearedNow = _clearState >= ClearableObjectItem.ClearState.ClearingEnd;

        if (previouslyCleared == clearedNow)
            return;

        clearedItems += clearedNow ? +1 : -1;
        // A cleared item's collider is switched off, and it is switched back on if the item leaves
        // the cleared range.
        _item.Collider.enabled = !clearedNow;

        if (Progress >= 1f)
            ClearingEnd();
    }

    #region IEntityView
    public void Init(EntityBase _base, EntityData _data)
    {
        Owner = _base;
    }
    #endregion
}

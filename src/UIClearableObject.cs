/*
 * Turns recipe drags into clearing. Drag start begins a clearing session and hides the panel, and
 * each drag frame over an item drains that item's life. Drag end shows the panel again and asks
 * the entity to finish the session. The panel listens to the entity's OnClearEnd and closes itself
 * once a clear succeeds.
 */
using UnityEngine;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;

public class UIClearableObject : UIFeedBase
{
    protected override void SetTargets(EntityBase _entity)
    {
        if (_entity is EntityClearable)
        {
            // A subscription is added on each call, and OnClose or a successful clear removes it.
            targets = new EntityBase[] { _entity as EntityClearable };
            ((EntityClearable)_entity).OnClearEnd += OnCleared;
        }
        else
            targets = null;
    }

    public override void OnClose()
    {
        base.OnClose();

        EntityClearable _clearable = target as EntityClearable;
        if (_clearable != null)
            _clearable.OnClearEnd -= OnCleared;
    }

    /// <summary>
    /// A failed clear leaves the panel open for another attempt.
    /// </summary>
    private void OnCleared(bool _cleared)
    {
        if (_cleared)
        {
            if (target is EntityClearable _clearable)
                _clearable.OnClearEnd -= OnCleared;
            // Nulling target before Close means OnClose and a later drag end find no entity to act
            // on.
            target = null;
            Close();
        }
    }

    protected override void OnRecipeDragStart(int _reciepeId)
    {
        base.OnRecipeDragStart(_reciepeId);

        EntityClearable _target = (EntityClearable)target;
        _target.ClearingBegin();

        HidePanelAndItems();
    }

    protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        base.OnRecipeeDragEnd(_recipeID, _isCanceled);

        ShowPanelAndItems();

        EntityClearable _target = (EntityClearable)target;
        if (_target != null)
            _target.ClearingEnd();
    }

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
    {
        ClearableObjectItem _clearableItem = _mouseObject.GetComponent<ClearableObjectItem>();
        // Only items still below ClearingEnd take damage, and only when the item's object belongs
        // to this panel's entity.
        if (_clearableItem != null && _clearableItem.State < ClearableObjectItem.ClearState.ClearingEnd)
        {
            if (target != _clearableItem.Owner.Owner)
                return false;

            // Life drops by DamagePerSecond for each second of drag frames; for example, life 1 at
            // the default rate of 1 is used up after about one second.
            _clearableItem.Life -= _clearableItem.DamagePerSecond * Time.deltaTime;
            // Reaching ClearingEnd updates the owner's count, which can end the whole session
            // right away.
            _clearableItem.State = _clearableItem.Life <= 0 ? ClearableObjectItem.ClearState.ClearingEnd : ClearableObjectItem.ClearState.Clearing;
            
            return true;
        }
        return false;
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        _info.HarvestSprite = targetJob.Settings.CollectorImage;
    }
}

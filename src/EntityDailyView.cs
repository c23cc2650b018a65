/*
 * Delays the item effects of a daily bonus payout and replays them as drops from ItemDropPoint
 * after DropTimeout seconds. The entity's OnBeforeCollected starts recording the effects.
 * OnCollected ends the recording, points every recorded effect at the drop point, and schedules
 * playback.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;

public class EntityDailyView : MonoBehaviour, IEntityView
{
    public GameObject ItemDropPoint;

    protected EntityDaily owner;
    public float DropTimeout = 0.5f;

    public virtual void Init(EntityBase _base, EntityData _data)
    {
        // Only an EntityDaily owner is wired, so with any other entity this view stays inert.
        owner = _base as EntityDaily;

        if (owner == null)
            return;

        owner.OnBeforeCollected += StartRecord;
        owner.OnCollected += PlayRecord;
    }

    protected virtual void OnDestroy()
    {
        if (owner == null)
            return;

        owner.OnBeforeCollected -= StartRecord;
        owner.OnCollected -= PlayRecord;

        // Clearing owner makes a repeated OnDestroy return early instead of unsubscribing twice.
        owner = null;
    }


    private void StartRecord()
    {
        Player.Current.Items.EffectDelayBegin();
    }

    private void PlayRecord()
    {
        var stack = Player.Current.Items.EffectDelayEnd();

        foreach (var t in stack.Stack)
        {
            t.Object = ItemDropPoint;
            t.Type = DisplayType.Drop;
        }

        this.CallTimeout(() => 
        {
            Player.Current.Items.EffectDelayExecute(stack);
        }, DropTimeout);

    }
}

/*
 * Decides when a player has no seeds left for a farm recipe, and lets farm growing go ahead in
 * that case or while the Subscribtion booster is unlocked. IsLastSeed and IsAllSpent first check
 * the "Seeds" tag and the player's item count, then scan every EntityFarm of the player: a current
 * job or a pending drop of the same item means more seeds are still on the way. StartJob grants
 * one free copy of the recipe item when IsAllSpent holds. It runs base.StartJob inside an
 * EffectDelayBegin/EffectDelayEnd window, then replays the collected item effects with an extra -1
 * entry for the recipe item.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityFarm : EntityProducer
{
    /// <summary> Последняя семечка </summary>
    public static bool IsLastSeed(Item _itemsConsumed, Player _player = null)
    {
        // True only when the item has the "Seeds" tag, the player holds some, using
        // _itemsConsumed.Count would leave none, and no farm grows or drops it. Example: holding 3
        // with Count 3 gives 3 - 3 = 0, so the farm scan runs; with Count 2 the remainder 1
        // returns false.
        if (!_itemsConsumed.Data.GotTag("Seeds"))
        {
            return false;
        }
        if (_player == null)
        {
            _player = Player.Current;
        }
        // Holding none returns false here, whereas in IsAllSpent a zero count is what leads to
        // true.
        if (_player.Items.ItemCount(_itemsConsumed.id) <= 0)
        {
            return false;
        }
        if (_player.Items.ItemCount(_itemsConsumed.id) - _itemsConsumed.Count > 0)
        {
            return false;
        }
        var farms = _player.Entities.GetEntities<EntityFarm>();
        //Проверка фарм
        foreach (var farm in farms)
        {
            var job = farm.jobs.GetCurrentJob();
            //В фарме есть выращивание, где используются эти семена
            if (job != null && job.AsItem == _itemsConsumed.Data) return false;
            //В фарме есть дроп
            var drops = farm.jobs.GetDrop();
            foreach (var drop in drops)
            {
                if (drop.AsItem == _itemsConsumed.Data)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Looks the id up in ItemDatabase.instance and defers to the ItemData overload.
    /// </summary>
    public static bool IsAllSpent(int _itemsConsumedId, Player _player = null)
    {
        return IsAllSpent(ItemDatabase.instance[_itemsConsumedId], _player);
    }

    /// <summary> Семечки закончились </summary>
    public static bool IsAllSpent(Item _itemsConsumed, Player _player = null)
    {
        return IsAllSpent(_itemsConsumed.Data, _player);
    }

    public static bool IsAllSpent(ItemData _itemsConsumed, Player _player = null)
    {
        // While the booster is unlocked, seeds are never reported as spent; RemoveComponents below
        // also skips consuming them then.
        if (VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion))
        {
            return false;
        }
        if (_itemsConsumed == null || !_itemsConsumed.GotTag("Seeds"))
        {
            return false;
        }
        if (_player == null)
        {
            _player = Player.Current;
        }
        // Any positive count means not spent; zero or below goes on to the farm scan.
        if (_player.Items.ItemCount(_itemsConsumed.id) > 0)
        {
            return false;
        }
        var farms = _player.Entities.GetEntities<EntityFarm>();
        //Проверка фарм
        foreach (var farm in farms)
        {
            var job = farm.jobs.GetCurrentJob();
            //В фарме есть выращивание, где используются эти семена
            if (job != null && job.AsItem == _itemsConsumed) return false;
            //В фарме есть дроп
            var drops = farm.jobs.GetDrop();
            foreach (var drop in drops)
            {
                if (drop.AsItem == _itemsConsumed)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary> Можно ли начать выращивание </summary>
    public override bool CanStart(ItemCraftData _recipe)
    {
        // A null recipe is refused; otherwise the booster, the base check or having no seeds at
        // all each allow the start, so a player who is out of seeds can still plant.
        return _recipe != null && (VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion) ||
                                   (base.CanStart(_recipe) || IsAllSpent(_recipe.Item)));
    }

    /// <summary> Разрешается выращивание </summary>
    public override bool StartJob(ItemCraftData _recipe)
    {
        // The free copy is added before base.StartJob, so the player holds one when the job
        // starts; DisplayType.DoNotShow keeps it from being displayed.
        if (IsAllSpent(_recipe.Item))
        {
            Player.Items.AddItem(_recipe.Item.id, 1, ViewGameObject, StatisticTag.Farm, ProcessMethod.Free, DisplayType.DoNotShow);
        }
        //Считаем только тратившиеся предметы
        Player.Items.EffectDelayBegin();

        bool started = base.StartJob(_recipe);

        // EffectDelayEnd returns the item updates gathered since EffectDelayBegin, which here are
        // those caused by base.StartJob.
        var itemsStack = Player.Items.EffectDelayEnd();
        //Если предметы тратятся и их использовали, то вернем
        if (itemsStack.Stack.Count > 0)
        {
            // The extra -1 entry for the recipe item is appended only when the start produced
            // updates, and then the whole stack is executed; with an empty stack nothing is
            // executed.
            itemsStack.Stack.Add(new PlayerItems.OnItemUpdateStack(_recipe.Item.id, -1, ViewGameObject, DisplayType.Normal, false));
            Player.Items.EffectDelayExecute(itemsStack);
        }
        return started;
    }

    protected override bool RemoveComponents(ItemCraftData _recipe)
    {
        // With the booster unlocked, no components are taken and the removal counts as done.
        if (VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion))
        {
            return true;
        }
        return base.RemoveComponents(_recipe);
    }
}

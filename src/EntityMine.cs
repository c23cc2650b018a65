using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;

/// <summary>
/// A mine that stands broken until it is repaired for its cost (and after its repair time); then
/// it works its recipe. A tap opens its window while it has nothing to give or do.
/// </summary>
public class EntityMine : EntityProducer
{
    /// <summary> The repair: its cost and its time ("time", "components" as in a recipe) </summary>
    public JsonObject repair = new JsonObject();

    public ItemCraftData RepairInfo { get; private set; }

    public bool IsRepaired => CurrentEntityState != EntityState.BROKEN;

    protected override void Init()
    {
        base.Init();
        RepairInfo = new ItemCraftData(repair);
        CurrentEntityState = EntityState.BROKEN;
        // The repair is a job that makes nothing; its end repairs the mine.
        jobs.OnProduceFinish += (_data, _job) =>
        {
            if (!IsRepaired && _job.AsItem == null)
                CurrentEntityState = EntityState.IDLE;
        };
        map.OnSelectFirst += _isClickable =>
        {
            if (!_isClickable || jobs.GotJob() || jobs.GotDrop())
                return false;
            UIMine.Show(this);
            return true;
        };
    }

    /// <summary> Pays the repair (the payment dialog offers what is short) and starts it </summary>
    public void TryRepair()
    {
        if (IsRepaired || jobs.GotJob())
            return;
        Payment.Pay(RepairInfo.Components, StatisticTag.BUILD, () => jobs.AddJob(RepairInfo.Time), null, ViewGameObject);
    }

    /// <summary> Pays the recipe (the payment dialog offers what is short) and queues its job </summary>
    public override bool StartJob(ItemCraftData _recipe)
    {
        if (!IsRepaired || _recipe == null || !IsIdle() || DropIsFull())
            return false;
        Payment.Pay(_recipe.Components, StatisticTag.Mine, () => jobs.AddJob(_recipe), null, ViewGameObject);
        return true;
    }
}

/*
 * Feeding panel for yard animals: it turns a yard into a list of its units as targets, sums up
 * their job queues into which panel parts to show, and handles a recipe or the basket being
 * dragged onto animals. A recipe dropped on a matching animal with queue room and no waiting drop
 * takes the ingredients from the player and queues the job, or else goes to StartQueueAdd, which
 * the drag end finishes through StartQueueJobStart. The basket claims an animal's drops. The
 * collected list makes each animal count once per drag; drag end clears it and rebuilds the panel.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;

public class UIFeedAnimalInterface : UIFeedBase
{
    private bool basketActive = true;
    private bool foodActive = true;


    /// <summary>
    /// Accepts a yard or an animal, which is mapped to its yard; any other entity becomes the
    /// single target, and a yard without units opens the shop for its unit type and leaves the
    /// targets unchanged.
    /// </summary>
    protected override void SetTargets(EntityBase _entity)
    {
        var entity = _entity as EntityYard;

        if (entity == null)
        {
            var entityAnimal = _entity as EntityAnimal;

            if (entityAnimal == null)
            {
                this.target = _entity;
                return;
            }

            entity = entityAnimal.Yard;
        }

        if (entity == null || entity.Units.Count == 0)
        {
            if (entity != null) ShopWindow.Show(entity.UnitType);
            return;
        }

        this.targets = new EntityBase[entity.Units.Count];

        for (var i = entity.Units.Count - 1; i >= 0; i--)
        {
            this.targets[i] = entity.Units[i];
        }
    }

    /// <summary>
    /// gotFree receives gotEmpty from SetUIInfo, so recipes show when some animal is idle and the
    /// basket shows when some animal has a drop.
    /// </summary>
    protected void SetDropAndReciept(ref FeedUIResult _info, bool gotFree, bool gotDrops)
    {
        basketActive = gotDrops;
        foodActive = gotFree;

        _info.HarvestActive = basketActive;
        _info.RecipesActive = foodActive;

        _info.HarvestSprite = this.targetJob.Settings.CollectorImage;
        _info.Receipes = this.targetJob.Settings.RecipeList;
    }

    protected override void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceBegin(_componentJobQueueData, _entityJob);
        // Production start or end rebuilds the panel only when no drag is in progress, closing the
        // progress popup first.
        if (!IsDragging)
        {
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Close();

            this.Init(this.target);
        }
    }

    protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceEnd(_componentJobQueueData, _entityJob);
        if (!IsDragging)
        {
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Close();

            this.Init(this.target);
        }
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        if (this.targetJobs == null)
        {
            return;
        }

        _info.ShowRecipeComponent = true;

        var gotEmpty = false;
        var gotDrops = false;
        var gotGenerating = false;


        // Each job counts in one bucket only, and a drop wins over a running job; with one animal
        // holding a drop, one idle and one producing, basket and recipes both show, the progress
        // bar gets all jobs and the panel does not auto close.
        foreach (var _job in this.targetJobs)
        {
            if (_job.GotDrop())
            {
                gotDrops = true;
                continue;
            }

            var entityJob = _job.GetCurrentJob();

            if (entityJob == null)
            {
                gotEmpty = true;
                continue;
            }

            gotGenerating = true;
        }

        SetDropAndReciept(ref _info, gotEmpty, gotDrops);

        _info.ProgressbarTargets = gotGenerating ? this.targetJobs : null;

        // Auto close only when nothing can be collected or fed.
        _info.AutoClose = !gotDrops && !gotEmpty;
    }


    protected override bool DragHandle(UnityEngine.GameObject _object, int _reciepeId)
    {
        // With no target the drag events are unsubscribed and the drop is refused.
        if (target == null)
        {
            UnityEngine.Debug.LogError("Target not found in " + GetType().Name);
            UIEventManager.OnRecipeDragStart -= RecipeDragStart;
            UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
            return false;
        }

        var entityView = _object.GetComponent<EntityView>();
        // Only an entity of the same category as the target accepts the drop, and true is returned
        // even when OnRecieptEnter refuses it; the panel hides only when something happened.
        if (entityView != null && entityView.Entity != null &&
            this.target.EntityData.Category == entityView.Entity.EntityData.Category)
        {
            if (OnRecieptEnter(_reciepeId, entityView.Entity))
            {
                this.HidePanelAndItems();
            }

            return true;
        }
        return false;
    }

    private bool OnRecieptEnter(int id, EntityBase entity)
    {
        // An animal already handled in this drag is skipped.
        if (IsInCollectedItem(entity))
        {
            return false;
        }

        // A negative id stands for the basket rather than a recipe.
        if (id >= 0)
        {
            var jobData = entity.GetData<ComponentJobQueueData>();
            var jobs = jobData.GetJobs();

            if (entity.EntityData == target.EntityData)
            {
                // Room means fewer jobs than queue slots plus one; with 2 slots, counts of 0, 1 or
                // 2 accept another job.
                if (jobs == null || jobs.Count < jobData.GetQueueSlots() + 1)
                {
                    if (!jobData.GotDrop())
                    {
                        AddInCollectedItem(entity);
                        var recipeFirst = jobData.Settings.GetRecipe(id);
                        if (recipeFirst == null)
                        {
                            UnityEngine.Debug.LogError("Can't find recipe for item with it " + id);
                            return false;
                        }

                        // If the ingredients cannot be removed, the first component's icon goes to
                        // StartQueueAdd instead of adding a job, and the drop still counts as
                        // handled.
                        if (Player.Current.Items.RemoveItems(recipeFirst.Components, entity.ViewGameObject,
                            StatisticTag.RECIPE))
                        {
                            AddJob(recipeFirst, entity);
                        }
                        else
                        {
                            StartQueueAdd(entity, recipeFirst.Components[0].Data.icon);
                        }

                        return true;
                    }
                }
            }
        }
        else
        {
            return OnBasketEnter(entity);
        }

        return false;
    }

    private bool OnBasketEnter(EntityBase entity)
    {
        var entityComponent = entity.GetData<ComponentJobQueueData>();
        if (entityComponent.GotDrop() == false)
        {
            return false;
        }


        // On a successful claim the animal is marked collected; otherwise its drops are passed to
        // UIStorage.Extend and false keeps the panel shown.
        if (entityComponent.ClaimDropAll())
        {
            AddInCollectedItem(entity);
            return true;
        }

        var drops = new System.Collections.Generic.List<Mimenia.SDK.Items.Item>(entityComponent.GetDrop().Length);

        foreach (var drop in entityComponent.GetDrop())
        {
            drops.Add(drop);
        }

        UIStorage.Extend(drops);

        return false;
    }

    private void AddJob(ItemCraftData _recipe, EntityBase _entity)
    {
        _entity.GetData<ComponentJobQueueData>().AddJob(_recipe);
    }

    protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        // Drag end resets the per-drag state, finishes any pending queue add with the dragged
        // recipe, and rebuilds the panel if it is still open and the drag was not cancelled.
        CollectedItem.Clear();
        ShowPanelAndItems();

        if (startQueue != null)
        {
            StartQueueJobStart(_recipeID);
            StartQueueClear();
        }

        if (IsOpened && !_isCanceled)
        {
            this.Init(this.target);
        }
    }
}

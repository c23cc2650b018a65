using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary> What a feed window offers for its targets, as its subclass sets it up </summary>
public struct FeedUIResult
{
    /// <summary> Recipes that are dragged onto the targets </summary>
    public List<ItemCraftData> Receipes;
    public bool RecipesActive;
    /// <summary> Shows the recipe's first component (the feed) instead of its product </summary>
    public bool ShowRecipeComponent;
    /// <summary> Recipes above the player's level are left out </summary>
    public bool HideHighLevelItems;
    /// <summary> The basket that is dragged to collect; none when null </summary>
    public Sprite HarvestSprite;
    public bool HarvestActive;
    /// <summary> Jobs whose progress bars are shown </summary>
    public IList<ComponentJobQueueData> ProgressbarTargets;
    /// <summary> The main target is highlighted and shown by the camera </summary>
    public bool AutoMainTarget;
    /// <summary> The panel closes at once; only its progress bars stay </summary>
    public bool AutoClose;
}

/// <summary>
/// A window over map entities: its recipes and basket are dragged from the panel onto its targets.
/// Subclasses pick the targets, set up what is offered and handle each object under the pointer.
/// </summary>
public abstract class UIFeedBase : WindowBase
{
    [SerializeField] private GameObject panel;
    [SerializeField] private Text label;
    [SerializeField] private GUIList items;

    protected EntityBase target;
    protected EntityBase[] targets;
    protected ComponentJobQueueData targetJob;
    protected ComponentJobQueueData[] targetJobs;

    /// <summary> Targets that took the current drag, each at most once </summary>
    protected readonly List<EntityBase> CollectedItem = new List<EntityBase>();
    protected bool IsCollected => CollectedItem.Count > 0;
    /// <summary> Targets that wait for the end of the drag to start, paid in one batch </summary>
    protected List<EntityBase> startQueue;
    public bool IsDragging { get; private set; }

    private int draggedId;
    private GameObject pointerObject;
    private readonly List<DragItemPrefab> shown = new List<DragItemPrefab>();

    #region Open / close
    public override bool Open(EntityBase _entity)
    {
        if (!SetupTargets(_entity) || !Open())
            return false;
        Refresh();
        return true;
    }

    /// <summary> Sets the window up again for the entity's targets </summary>
    public void Init(EntityBase _entity)
    {
        if (SetupTargets(_entity))
            Refresh();
        else
            Close();
    }

    public override void OnOpen()
    {
        UIEventManager.OnRecipeDragStart += RecipeDragStart;
        UIEventManager.OnRecipeeDragEnd += RecipeeDragEnd;
    }

    public override void OnClose()
    {
        UIEventManager.OnRecipeDragStart -= RecipeDragStart;
        UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
        SubscribeJobs(false);
        IsDragging = false;
        CollectedItem.Clear();
        if (SelectionHighlight.instance != null)
            SelectionHighlight.instance.HideHighlight();
        var progress = GUIElement<WindowBase>.GetElement<UIProgressInterface>();
        if (progress != null)
            progress.Close();
    }

    private bool SetupTargets(EntityBase _entity)
    {
        SubscribeJobs(false);
        target = null;
        targets = null;
        CollectedItem.Clear();
        SetTargets(_entity);
        if (targets == null && target != null)
            targets = new[] {target};
        if (targets == null || targets.Length == 0)
            return false;
        if (target == null || Array.IndexOf(targets, target) < 0)
            target = targets[0];
        SetJobs();
        SubscribeJobs(true);
        return true;
    }

    private void SetJobs()
    {
        targetJob = target.GetData<ComponentJobQueueData>();
        var jobs = new List<ComponentJobQueueData>();
        foreach (var entity in targets)
        {
            var data = entity != null ? entity.GetData<ComponentJobQueueData>() : null;
            if (data != null)
                jobs.Add(data);
        }
        targetJobs = jobs.ToArray();
    }

    /// <summary> Makes _entity the main target, first among the targets </summary>
    protected void SwitchFirstTarget(EntityBase _entity)
    {
        var list = new List<EntityBase>(targets);
        list.Remove(_entity);
        list.Insert(0, _entity);
        targets = list.ToArray();
        target = _entity;
        SetJobs();
    }

    private void SubscribeJobs(bool _subscribe)
    {
        if (targetJobs == null)
            return;
        foreach (var job in targetJobs)
        {
            job.OnProduceEnqueue -= OnProduceEnqueue;
            job.OnProduceBegin -= OnProduceBegin;
            job.OnProduceFinish -= OnProduceEnd;
            job.OnDropsClaimed -= OnDropsClaimed;
            if (!_subscribe)
                continue;
            job.OnProduceEnqueue += OnProduceEnqueue;
            job.OnProduceBegin += OnProduceBegin;
            job.OnProduceFinish += OnProduceEnd;
            job.OnDropsClaimed += OnDropsClaimed;
        }
    }

    /// <summary> Fills the panel with what the subclass offers </summary>
    private void Refresh()
    {
        var info = new FeedUIResult {RecipesActive = true, HarvestActive = true, HideHighLevelItems = true, AutoMainTarget = true};
        SetUIInfo(ref info);

        items.Clear();
        shown.Clear();
        var names = new List<string>();
        if (info.Receipes != null)
        {
            foreach (var recipe in info.Receipes)
            {
                if (info.HideHighLevelItems && recipe.Level > Player.Current.level)
                    continue;
                var item = AddItem();
                item.Init(recipe, target.EntityData.Category, true, info.ShowRecipeComponent ? 0 : -1);
                item.Active &= info.RecipesActive;
                item.name = item.RecipeItemShown.Data.name;
                names.Add(item.name);
            }
        }
        if (info.HarvestSprite != null)
        {
            var basket = AddItem();
            basket.Init(info.HarvestSprite, target.EntityData.Category, info.HarvestActive);
            basket.name = info.HarvestSprite.name;
            names.Add(basket.name);
        }
        label.text = target.EntityData.name + ": " + string.Join(", ", names);

        var map = target.GetData<ComponentMapObjectData>();
        if (info.AutoMainTarget && map != null && map.mapObject != null)
            SelectionHighlight.instance.ShowHighlight(map.mapObject, true);

        if (info.AutoClose)
            Close();
        if (info.ProgressbarTargets != null)
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Show(info.ProgressbarTargets);
        AfterInit();
    }

    private DragItemPrefab AddItem()
    {
        var item = items.GetItem<DragItemPrefab>();
        item.index = shown.Count;
        if (item.GetComponent<PointerRelay>() == null)
            item.gameObject.AddComponent<PointerRelay>().Owner = this;
        shown.Add(item);
        return item;
    }

    public void HidePanelAndItems()
    {
        panel.SetActive(false);
        foreach (var item in shown)
            item.gameObject.SetActive(item.IsDragging);
    }

    public void ShowPanelAndItems()
    {
        panel.SetActive(true);
        foreach (var item in shown)
            item.gameObject.SetActive(true);
    }
    #endregion

    #region Drag
    /// <summary> UIEventManager: a recipe (or the basket, id -1) is dragged from the panel </summary>
    protected void RecipeDragStart(int _recipeId)
    {
        IsDragging = true;
        draggedId = _recipeId;
        pointerObject = null;
        CollectedItem.Clear();
        OnRecipeDragStart(_recipeId);
    }

    /// <summary> UIEventManager: the drag ended </summary>
    protected void RecipeeDragEnd(int _recipeId, bool _isCanceled)
    {
        if (!IsDragging)
            return;
        IsDragging = false;
        pointerObject = null;
        OnRecipeeDragEnd(_recipeId, _isCanceled);
    }

    /// <summary> The pointer of the drag is over _object </summary>
    private void DragOver(GameObject _object)
    {
        pointerObject = _object;
        if (!IsDragging || _object == null || DragHandle(_object, draggedId))
            return;
        // An object that stands for a whole map object hands the drop to it, with its drop animation.
        var dropTarget = _object.GetComponentInParent<IDropTarget>();
        if (dropTarget == null || dropTarget.GetTarget() == _object || !DragHandle(dropTarget.GetTarget(), draggedId))
            return;
        var animator = dropTarget.GetAnimator();
        if (animator != null && !string.IsNullOrEmpty(dropTarget.GetAnimatorDropTriggerName()))
            animator.SetTrigger(dropTarget.GetAnimatorDropTriggerName());
    }

    /// <summary> A pointer held over an object keeps acting on it every frame </summary>
    private void Update()
    {
        if (IsDragging && pointerObject != null)
            DragOver(pointerObject);
    }

    protected virtual void OnRecipeDragStart(int _reciepeId)
    {
        var map = target.GetData<ComponentMapObjectData>();
        if (map != null && map.mapObject != null)
            SelectionHighlight.instance.ShowHighlight(map.mapObject, false);
    }

    protected virtual void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        ShowPanelAndItems();
    }

    /// <summary> The dragged recipe is over _mouseObject; true when the object took it </summary>
    protected abstract bool DragHandle(GameObject _mouseObject, int _reciepeId);

    protected bool IsInCollectedItem(EntityBase _entity)
    {
        return CollectedItem.Contains(_entity);
    }

    protected virtual void AddInCollectedItem(EntityBase _addedEntity)
    {
        CollectedItem.Add(_addedEntity);
    }

    /// <summary> Holds the entity until the drag ends; the icon waits over it </summary>
    protected void StartQueueAdd(EntityBase _entity, Sprite _icon)
    {
        if (startQueue == null)
            startQueue = new List<EntityBase>();
        startQueue.Add(_entity);
        Bubbles.ShowCustom(_entity.BubbleNode, "queue", Bubbles.BDrop(_icon));
    }

    /// <summary> Pays the recipe's components for all the queued targets at once, then starts their jobs </summary>
    protected void StartQueueJobStart(int _recipeID)
    {
        var queued = new List<KeyValuePair<ComponentJobQueueData, ItemCraftData>>();
        var price = new List<Item>();
        foreach (var entity in startQueue)
        {
            var jobs = entity.GetData<ComponentJobQueueData>();
            var recipe = jobs.Settings.GetRecipe(_recipeID);
            if (recipe == null)
                continue;
            queued.Add(new KeyValuePair<ComponentJobQueueData, ItemCraftData>(jobs, recipe));
            PlayerItems.AddItemsToListWithoutDuplicates(recipe.Components, price);
        }
        if (queued.Count == 0)
            return;
        Payment.Pay(price, StatisticTag.START_PRODUCE, () => queued.ForEach(_q => _q.Key.AddJob(_q.Value)), null, startQueue[0].ViewGameObject);
    }

    protected void StartQueueClear()
    {
        if (startQueue == null)
            return;
        foreach (var entity in startQueue)
        {
            if (entity != null && entity.BubbleNode != null)
                Bubbles.HideAll(entity.BubbleNode, true);
        }
        startQueue = null;
    }

    /// <summary> Offers the bonus item as one more recipe </summary>
    protected void AddBonusToRecipes(FeedUIResult _info, Mimenia.SDK.VIPBonus.BonusItem _bonus)
    {
        _info.Receipes.Add(new ItemCraftData(_bonus.Item));
    }
    #endregion

    #region Setup and events for subclasses
    protected abstract void SetTargets(EntityBase _entity);

    protected abstract void SetUIInfo(ref FeedUIResult _info);

    /// <summary> The panel is filled: it shows, unless it closed itself </summary>
    protected virtual void AfterInit()
    {
        if (IsOpened)
            ShowPanelAndItems();
    }

    /// <summary> The targets' queues changed </summary>
    protected virtual void OnQueueUpdate()
    {
        RefreshProgress();
    }

    private void OnDropsClaimed(ComponentJobQueueData _data)
    {
        OnQueueUpdate();
    }

    private static void RefreshProgress()
    {
        var progress = GUIElement<WindowBase>.GetElement<UIProgressInterface>();
        if (progress != null && progress.IsOpened)
            progress.Refresh();
    }

    protected virtual void OnProduceEnqueue(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        RefreshProgress();
    }

    protected virtual void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        RefreshProgress();
    }

    protected virtual void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        RefreshProgress();
    }
    #endregion

    /// <summary> On each icon of the panel: tells the window what the dragged icon is over </summary>
    private class PointerRelay : MonoBehaviour, IDragHandler
    {
        public UIFeedBase Owner;

        public void OnDrag(PointerEventData _eventData)
        {
            Owner.DragOver(_eventData.pointerCurrentRaycast.gameObject);
        }
    }
}

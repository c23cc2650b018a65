/*
 * Clears obstacles by dragging the required tool, or the multitool bonus item, onto collectable
 * entities. Open refuses with a message when a quest is required and is neither playing nor
 * complete. SetTargets gathers every entity of PossibleTargets, with the clicked one first.
 * DragHandle accepts each matching entity once and either collects it at once or queues it. At
 * drag end the queued entities are paid for together and are collected when payment succeeds.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System.Collections.Generic;
using UnityEngine;
using VIPBonus = Mimenia.SDK.VIPBonus;

/// <summary>
/// Интерфейс для уборки препятствий
/// </summary>
public class UIGarbageInterface : UIFeedBase
{
	/// <summary>
	/// Требуется ли определенный квест для того, чтобы тыкнуть на мусор
	/// </summary>
	public bool IsQuestRequired;

	/// <summary>
	/// Требуемый квест для работы GUI
	/// </summary>
	public QuestData QuestRequired;
	public StringLocale OnBlockedMessage;

	/// <summary>
	/// Возможные категории объектов, для сбора
	/// </summary>
	public EntityCategory[] PossibleTargets;

	/// <summary>
	/// Fetched in Awake; in CheckGarbage its item is accepted on any target, regardless of the item
	/// that target requires.
	/// </summary>
	private VIPBonus.BonusItem multitoolRef;

	protected override void Awake()
	{
		base.Awake();
		multitoolRef = VIP.GetBonusInfo<VIPBonus.BonusItem>(VIP.BoosterType.Multitool, null);
	}

    public override bool Open(EntityBase _entity)
    {
        if (IsQuestRequired && !Player.Current.Quests.IsPlayingOrComplete(QuestRequired))
        {
            SoaringText.instance.Init((string)OnBlockedMessage);
            return false;
        }
        return base.Open(_entity);
    }

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
	{
		EntityCollectable garbage = CheckGarbage(_mouseObject, _reciepeId);
		// Until something is collected only the window's own target is accepted; afterwards the
		// drag can sweep on to others.
		if (!IsCollected && garbage != null && target != garbage)
			return false;
		if (IsInCollectedItem(garbage))
			return false;
		if (garbage != null)
		{
			AddInCollectedItem(garbage);
			// An entity whose Collect returns false is queued with the dragged item's icon, or
			// with the required item's icon when that lookup gives null.
			if (!garbage.Collect(false, ItemDatabase.instance[_reciepeId]))
				StartQueueAdd(garbage, ItemDatabase.instance[_reciepeId]?.icon ?? garbage.ItemRequired.icon);

            return true;
		}
		return false;
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		if (startQueue != null)
		{
			// One payment covers the whole queue: three queued entities cost one item entry with
			// count 3, and on success each is collected. The list is captured locally because the
			// queue is cleared right after.
			Item recipe = new Item(ItemDatabase.instance[_recipeID], startQueue.Count);
			List<EntityBase> queue = startQueue;

			Payment.Pay(new List<Item>() { recipe }, StatisticTag.bonus,
				() => queue.ForEach((g) => ((EntityCollectable)g).Collect(true, null)),
				null,
				startQueue[0].ViewGameObject);
			StartQueueClear();
		}

		base.OnRecipeeDragEnd(_recipeID, _isCanceled);
	}

	protected override void AddInCollectedItem(EntityBase _addedEntity)
	{
		if (!IsCollected)
			HidePanelAndItems();
		base.AddInCollectedItem(_addedEntity);
	}

	private EntityCollectable CheckGarbage(GameObject _object, int _itemID)
	{
		if (targets == null)
			return null;
		foreach (EntityBase target in targets)
		{
			if (target == null)
				continue;
			EntityCollectable garbage = (EntityCollectable)target;
			if (!IsInCollectedItem(target) && garbage.IsCollectable
				&& target.ViewObject != null && target.ViewGameObject == _object
				&& (_itemID == garbage.ItemRequired.id || _itemID == multitoolRef?.Item.id))
				return garbage;
		}
		return null;
	}

	protected override void SetTargets(EntityBase _entity)
	{
		EntityCollectable garbage = (EntityCollectable)_entity;
		// Without a required item the target list stays as it was.
		if (garbage.ItemRequired == null)
			return;

		List<EntityBase> entities = new List<EntityBase>();
		foreach (EntityCategory category in PossibleTargets)
			entities.AddRange(Player.Current.Entities.GetEntities(category));
		entities.Remove(_entity);
		entities.Insert(0, _entity);
		targets = entities.ToArray();
	}

	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		_info.Receipes = new List<ItemCraftData>(1) {
			new ItemCraftData(((EntityCollectable)target).ItemRequired) };

		// The multitool is offered only for non-residential targets and once its quest unlocks,
		// with high-level items left visible.
		if (target.EntityData.Category != EntityCategory.Residential && multitoolRef.Item.QuestUnlocked(Player.Current))
		{
			_info.HideHighLevelItems = false;
			AddBonusToRecipes(_info, multitoolRef);
		}
	}
}

/*
 * Serves producer entities in one of three modes chosen from the clicked entity: a timer view
 * while it works, collecting when it is ready, or starting a job when it is idle. SetTargets picks
 * the group the drag can sweep over, and SetUIInfo fills the panel for the mode. DragHandle
 * collects or starts a job on each group member the pointer passes. OnRecipeeDragEnd starts queued
 * jobs or moves the view to the next nearby producer that needs the same action, and closes the
 * window otherwise.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIProduceInterface : UIFeedBase
{
	/// <summary>
	/// Categories whose working producers are shown as a group in Timer mode; other categories show
	/// only the clicked one.
	/// </summary>
	[SerializeField]
	private EntityCategory[] massSelectCategories = new EntityCategory[0];

	private Mode mode;
	private enum Mode
	{
		Timer,
		Collect,
		BeginJob,
	}

	protected override void SetTargets(EntityBase _entity)
	{
		EntityProducer entity = (EntityProducer)_entity;
		if (entity.IsWorking())
			mode = Mode.Timer;
		else
			mode = entity.IsReady() ? Mode.Collect : Mode.BeginJob;

		if (mode == Mode.Timer && 
			!massSelectCategories.Contains(_entity.EntityData.Category))
		{
			target = _entity;
			return;
		}

		Sprite collector = _entity.GetSettings<ComponentJobQueueSettings>().CollectorImage;

		List<EntityBase> targetList = _entity.Controller.GetEntities(_entity.EntityData.Category);
		// Keeps same-category entities that share the clicked one's collector image; walking
		// backwards keeps the RemoveAt indices valid.
		for (int i = targetList.Count - 1; i >= 0; i--)
		{
			ComponentJobQueueSettings settings = targetList[i].GetSettings<ComponentJobQueueSettings>();
			if (settings == null || settings.CollectorImage != collector)
				targetList.RemoveAt(i);
		}

		if (mode == Mode.Timer)
		{
			for (int i = targetList.Count - 1; i >= 0; i--)
			{
				EntityProducer producer = targetList[i] as EntityProducer;
				if (producer == null || !producer.IsWorking())
					targetList.RemoveAt(i);
			}

			// In Timer mode only working producers remain, ordered by distance from the clicked
			// one.
			GameCamera.instance.SortByDistance(targetList, _entity.ViewObjectPosition);
		}

		// The clicked entity is always moved to the front of targets.
		targetList.Remove(_entity);
		targetList.Insert(0, _entity);
		targets = targetList.ToArray();
	}

	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		switch (mode)
		{
			case Mode.Timer:
				_info.ProgressbarTargets = targetJobs;
				_info.AutoMainTarget = false;
				break;

			case Mode.Collect:
				_info.HarvestSprite = targetJob.Settings.CollectorImage;
				break;

			case Mode.BeginJob:
				List<ItemCraftData> recipeList = targetJob.Settings.RecipeList;
				if (recipeList.Count > 0)
					_info.Receipes = recipeList;
				break;
		}
	}

	public override void OnClose()
	{
		base.OnClose();
		StartQueueClear();
	}

	protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
	{
		EntityView view = _mouseObject.GetComponent<EntityView>();
		if (view == null)
			return false;

		EntityProducer producerTarget = view.Entity as EntityProducer;
		if (producerTarget == null || targets.IndexOf(producerTarget) < 0 || IsInCollectedItem(producerTarget))
			return false;

		// On farms only the clicked producer is accepted until something has been collected.
		if (target.EntityData.Category == EntityCategory.Farm)
		{
			if (producerTarget != target && !IsCollected)
				return false;
		}

		switch (mode)
		{
			case Mode.Collect:
				if (producerTarget.IsReady() && producerTarget.TryCollect(null))
				{
					HidePanelAndItems();
					AddInCollectedItem(producerTarget);
					return true;
				}
				break;

			case Mode.BeginJob:
				if (producerTarget.IsIdle())
				{
					// Анимация
					HidePanelAndItems();
					// The recipe is resolved for this producer; a producer that cannot start it
					// yet is queued and handed to StartQueueJobStart at drag end.
					ItemCraftData itemRecipe = ItemDatabase.instance[_reciepeId].GetRecipe(producerTarget.EntityData);

					if (producerTarget.CanStart(itemRecipe))
						producerTarget.StartJob(itemRecipe);
					else
					{
						StartQueueAdd(producerTarget, itemRecipe.Item.Data.icon);
					}

					AddInCollectedItem(producerTarget);
					return true;
				}
				break;
		}

		return false;
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		ShowPanelAndItems();

		// A cancelled drag, or one that reached no producer, keeps the window open.
		if (_isCanceled || !IsCollected)
			return;

		switch (mode)
		{
			case Mode.BeginJob:
				if (startQueue != null)
				{
					StartQueueJobStart(_recipeID);
					StartQueueClear();
				}
				else if (ShowNext(FindNearestJobless))
					return;
				break;

			case Mode.Collect:
				if (ShowNext(FindNearestDropless))
					return;
				break;
		}

		Close();
	}

	private bool ShowNext(Func<EntityBase, bool> _condition)
	{
		foreach (ComponentJobQueueData job in targetJobs)
		{
			if (_condition(job.Entity))
			{
				// Runs only if some job's entity meets the condition; the nearest matching target
				// becomes the first target, is highlighted, and the camera moves to it.
				EntityBase nearest = GameCamera.instance.FindNearest<EntityBase>(targets, _condition);
				MapObject mapObject = nearest.GetData<ComponentMapObjectData>().mapObject;

				SwitchFirstTarget(nearest);
				SelectionHighlight.instance.ShowHighlight(mapObject, false);
				GameCamera.instance.Show(mapObject, null, 0f);
				ShowPanelAndItems();

				return true;
			}
		}
		return false;
	}

	private bool FindNearestJobless(EntityBase _entity)
	{
		// Entities farther than 10 units from the camera pivot are skipped; an offset of (6, 0, 8)
		// has square length 100 and still counts.
		if ((_entity.ViewObjectPosition - GameCamera.instance.GetPivot()).sqrMagnitude > 100f)
			return false;
		ComponentJobQueueData data = _entity.GetData<ComponentJobQueueData>();
		return !data.GotDrop() && !data.GotJob();
	}

	private bool FindNearestDropless(EntityBase _entity)
	{
		if ((_entity.ViewObjectPosition - GameCamera.instance.GetPivot()).sqrMagnitude > 100f)
			return false;
		ComponentJobQueueData data = _entity.GetData<ComponentJobQueueData>();
		return data.GotDrop();
	}
}

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Интерфейс фабрик
/// </summary>
public class UIFactory : UIProduceInterface
{
	/// <summary>
	/// Панель задач
	/// </summary>
	[Tooltip("Панель задач")]
	public TaskPanel TaskPanel;

    public Text attentionText;

    #region Initialization

    protected override void Awake()
	{
		base.Awake();

		// Скрытие панели задач
		TaskPanel.gameObject.SetActive(false);

        if (attentionText != null)
            attentionText.enabled = false;
	}

	/// <summary>
	/// Приводит мешанную сущность в привычный вид для этого окна (UI)
	/// </summary>
	protected override void SetTargets(EntityBase _entity)
	{
		// Factories always work on a single target, without mass selection.
		target = _entity;
	}

	/// <summary>
	/// Настроить UI
	/// </summary>
	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		List<ItemCraftData> recipeList = targetJob.Settings.RecipeList;
		if (recipeList.Count > 0)
			_info.Receipes = recipeList;
	}

	protected override void AfterInit()
	{
		base.AfterInit();
		OnQueueUpdate();
	}

	#endregion


	#region DropHandle

	/// <summary>
	/// Переопределение действий при перетаскивании
	/// </summary>
	/// <param name="_reciepeId">ID перетаскиваемого рецепта</param>
	protected override void OnRecipeDragStart(int _reciepeId)
	{
		
	}



	/// <summary>
	/// Переопределение действий при отпускании рецепта
	/// </summary>
	/// <param name="_recipeID">ID перетаскиваемого рецепта</param>
	/// <param name="_isCanceled">Была ли перетаскивание отменено?</param>
	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		if (_isCanceled)
			return;

		// Добавление в очередь
		EntityProducer producer = (EntityProducer)target;
		// A job starts only on an idle producer whose output slot is not full; a failed start only
		// skips the sound.
		if (producer != null && producer.IsIdle() && !producer.DropIsFull())
		{
			if (producer.StartJob(ItemDatabase.instance[_recipeID]))
				AudioController.Play("pop");

			// The task panel is refreshed even when StartJob fails, so it matches the producer's
			// current state.
			TaskPanel.Refresh();
		}
	}

    protected override void OnProduceEnqueue(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceEnqueue(_componentJobQueueData, _entityJob);
		OnQueueUpdate();
    }

	protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceEnd(_componentJobQueueData, _entityJob);
		OnQueueUpdate();
    }



    protected override void OnQueueUpdate()
    {
		TaskPanel.Init(targetJob);
        if (attentionText != null)
            attentionText.enabled = ((EntityProducer)target).DropIsFull();
    }

	#endregion

	#region Open/CLose

	public override void OnOpen()
	{
		TaskPanel.Open();
		base.OnOpen();
	}

	public override void OnClose()
	{
		TaskPanel.Close();
        if (attentionText != null)
            attentionText.enabled = false;

        base.OnClose();
	}

	/// <summary>
	/// Показать/Спрятать окно
	/// </summary>
	public override bool Open(EntityBase _entity)
	{
		EntityProducer producer = _entity as EntityProducer;
		// When output is waiting, opening the building collects it instead of showing the panel.
		if (producer != null && producer.jobs.GotDrop())
		{
			producer.TryCollect(null);
			return false;
		}

		return base.Open(_entity);
	}

	#endregion
}

/*
 * Abstract tutorial action that owns an ordered list of stage components on its own GameObject and
 * acts as their controller. AddStage creates each stage as a hidden component and makes this
 * branch its owner. Targets and UI targets fall back to the owner's lists unless private storage
 * creates separate lists on enable; conditions and the weak flag always go to the owner. OnEnable
 * runs RefreshLinks, which drops null stages and re-links owners down nested controllers. Cost is
 * the sum of the stage costs; start and stop events, state changes and continuation are left to
 * subclasses.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class TutorialBranch<T> : TutorialAction,
	ITutorialStageController
	where T : TutorialStage
{
	[HideInInspector]
	public List<T> Stages = new List<T>();

	protected int stageIndex;

	virtual public TutorialStage currentStage
	{
		// An out-of-range index yields null; for example, stageIndex -1, or equal to Count,
		// returns null.
		get => stageIndex >= 0 && stageIndex < Stages.Count ? Stages[stageIndex] : null;

		// IndexOf gives -1 for a stage that is absent or not a T, which the getter then reads as
		// no current stage.
		protected set => stageIndex = Stages.IndexOf(value as T);
	}

    public bool IsWeak
	{
		get => Owner.IsWeak;

		set => Owner.IsWeak = value;
	}

	public override int GetCost()
	{
		var cost = 0;
		foreach (var stage in Stages)
			if (stage != null)
				cost += stage.GetCost();
		return cost;
	}

	virtual public TutorialStage AddStage(Type _type, int _position = -1)
	{
        // _type must be a TutorialStage component or this cast fails. A stage that is not a T is
        // stored as a null entry, which RefreshLinks later removes.
        var stage = (TutorialStage)gameObject.AddComponent(_type);
        stage.hideFlags = HideFlags.HideInInspector;
        stage.Owner = this;

        // Any negative position appends; otherwise Insert needs a position from 0 to Count.
        if (_position < 0)
            Stages.Add(stage as T);
        else
            Stages.Insert(_position, stage as T);

		return stage;
	}

	public TP AddStage<TP>(int _position = -1) where TP : TutorialStage
    {
        return (TP)AddStage(typeof(TP), _position);
    }

    protected TutorialStage LastStage()
    {
        if (Stages.Count == 0) return null;
        return Stages[Stages.Count - 1];
    }

    public void RemoveStage(TutorialStage _stage)
	{
		// A stage not in the list is left alive and not destroyed.
		if (!Stages.Remove(_stage as T))
			return;
		_stage.Destroy();
	}

	public void RemoveStage(int _position)
	{
		// _position must be a valid index into Stages.
		RemoveStage(Stages[_position]);
	}

	public void UpdateFromObjects()
	{
	}

	#region Propagating setable values

	/// <summary>
	/// A null private list means the owner's list is used; OnEnable with privateTargetStorage
	/// supplies non-null lists.
	/// </summary>
	public List<EntityBase> Targets => targets ?? Owner.Targets;

	public List<GameObject> UITargets => uiTargets ?? Owner.UITargets;

    public List<Func<bool>> Conditions => Owner.Conditions;

    #endregion Propagating setable values

    public override void ResetComplete()
    {
        base.ResetComplete();
        foreach (var stage in Stages) 
            stage.ResetComplete();
    }

    public Transform GetNode() => View.Transform;

	[SerializeField]
	[Tooltip("Если истина - компонент использует собственный список целей вместо списка целей родителя")]
	[HideInInspector]
	private bool privateTargetStorage = false;

	[NonSerialized]
	public List<EntityBase> targets;

	[NonSerialized]
	public List<GameObject> uiTargets;

	protected virtual void OnEnable()
	{
		RefreshLinks();

		// Fresh empty lists are created on every enable, so targets gathered before a disable are
		// discarded.
		if (privateTargetStorage)
		{
			targets = new List<EntityBase>();
			uiTargets = new List<GameObject>();
		}
	}

	#region ITutorialController implementation

	public void RefreshLinks()
	{
        // Walks backwards so that RemoveAt does not shift entries that have not yet been visited.
        for (int i = Stages.Count - 1; i >= 0; i--)
        {
            var stage = Stages[i];
            if (stage == null)
            {
                Stages.RemoveAt(i);
                Debug.LogWarning($"Removing NULL stage for {name} at position {i}");
                continue;
            }

            stage.Owner = this;

            if (stage is ITutorialStageController stageController)
                stageController.RefreshLinks();
        }
	}

    public List<ITutorialStage> GetStages()
    {
        // Returns a new list each call, so changing it does not alter Stages.
        var list = new List<ITutorialStage>(Stages.Count);
        foreach (TutorialStage x in Stages)
            list.Add(x);
        return list;
    }

    public abstract event Action<ITutorialStageController> OnStartEvent;
    public abstract event Action<ITutorialStageController> OnStopEvent;

    public abstract void StateChange(TutorialStage _stage);

    public abstract void TryContinue();

    #endregion
}

/*
 * Plays a farm plot's growth animations from its entity's job queue. Init subscribes to the
 * queue's produce begin, update, finish and drop-claimed events and shows the current job's grow
 * stage, ready for an unclaimed drop, or idle; OnDestroy removes the same handlers. Each product
 * picks its AnimatorController from Animators, and Refresh maps the job timer to one of three grow
 * states.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class EntityFarmView : MonoBehaviour, IEntityView
{
	public Animator Anim;

	public JobAnimator[] Animators = new JobAnimator[0];

    private ComponentJobQueueData targetJob;
	private int indexPrevious = -1;
    private static int idle = Animator.StringToHash("idle");
    private static int[] grow = new[] { Animator.StringToHash("grow_1"), Animator.StringToHash("grow_2"), Animator.StringToHash("grow_3") };
    private static int ready = Animator.StringToHash("ready");
    private static int harvest = Animator.StringToHash("harvest");

    public void Init(EntityBase _base, EntityData _data)
	{
        // A null or destroyed base leaves the view unbound and its Animator untouched.
        targetJob = _base ? _base.GetData<ComponentJobQueueData>() : null;
		if (targetJob == null)
		{
			return;
		}

		targetJob.OnProduceBegin += SetAnimator;
		targetJob.OnProduceUpdate += Refresh;
		targetJob.OnProduceFinish += Finish;
		targetJob.OnDropClaimed += OnCollect;

		var job = targetJob.GetCurrentJob();
		var drop = targetJob.GetDrop().First();
		if (job != null)
		{
			SelectAnimator(job);
			Refresh(targetJob, job);
		}
		else if (drop != null)
		{
			SelectAnimator(drop);
			Finish(targetJob, null);
		}
        else
        {
            Anim.Play(idle);
        }
	}

	private void OnDestroy()
	{
		if (targetJob == null)
		{
			return;
		}

		targetJob.OnProduceBegin -= SetAnimator;
		targetJob.OnProduceUpdate -= Refresh;
		targetJob.OnProduceFinish -= Finish;
		targetJob.OnDropClaimed -= OnCollect;

        targetJob = null;
	}

	[System.Serializable]
	public class JobAnimator
	{
		[Id(typeof(ItemDatabase))]
		public int Item;
		public RuntimeAnimatorController Controller;
	}

	private void SelectAnimator(EntityProduction _prod)
	{
        // Reset so the first Refresh on the new controller always plays its stage.
        indexPrevious = -1;

		RuntimeAnimatorController runtimeController = null;
		// Searching from the end means the last entry for an item wins; no match clears the
		// controller and logs an error.
		for (int _index = Animators.Length - 1; _index >= 0; _index--)
		{
			if (Animators[_index].Item == _prod.ID)
			{
				runtimeController = Animators[_index].Controller;
				break;
			}
		}

		Anim.runtimeAnimatorController = runtimeController;

        if (runtimeController == null)
		    Debug.LogError("No controller found for item " + _prod.AsItem);
	}

	private void SetAnimator(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		SelectAnimator(_entityJob);
        Refresh(_componentJobQueueData, _entityJob);
	}

	private void Refresh(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
        // With Length 90, Timer 90 gives 2 - 2 = stage 0, Timer 45 gives 2 - 1 = 1, and Timer 10
        // gives 2 - 0 = 2.
        int index = 2 - (int)(3f * (_entityJob.Timer - 1) / _entityJob.Length);
        
        // Playing only on a stage change keeps the state from restarting every update; a negative
        // index is skipped without a log.
        if(index == indexPrevious)
            return;

        indexPrevious = index;

		if (grow.IsInRange(index))
		{
            Anim.Play(grow[index]);
		}
        else if(index > 0)
        {
            Debug.LogError("Grow frames out of range: " + index);
        }
	}

	private void Finish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		Anim.Play(ready);
	}

	private void OnCollect(ComponentJobQueueData _componentJobQueueData, EntityDrop _entityDrop)
	{
		Anim.Play(harvest);
	}
}

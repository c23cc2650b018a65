/*
 * Map entity for the festival stall. It passes job start and job-status calls to its job queue
 * data. When its map object is first selected while a reward is pending and no job runs, it
 * collects the reward through FestivalManager and raises OnRewardTaken.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityFestival : EntityBase
{
    private ComponentJobQueueData Job;
    private ComponentMapObjectData Map;

    public event Action OnRewardTaken;

    public GameObject MapObject => Map.mapObject.BubbleNode.gameObject;

    protected override void Init()
    {
        base.Init();

        Job = GetData<ComponentJobQueueData>();
        Map = GetData<ComponentMapObjectData>();

        if (Map != null)
            Map.OnSelectFirst += _isClickable =>
            {
                if (FestivalManager.Instance.GotReward() && !GotJob())
                {
                    TakeReward();
                    return true;
                }
                return false;
            };
    }

    public void StartJob(int duration)
    {
        Job.AddJob(duration);
    }

    public bool GotJob()
    {
        return Job.GotJob();
    }

    public void TakeReward()
    {
        // The event is raised only when the coins were actually added to the player's items.
        if (FestivalManager.Instance.GetReward())
            OnRewardTaken.Execute();
    }
}

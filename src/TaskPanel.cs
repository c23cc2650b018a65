/*
 * Lists a producer's job queue as text lines: each job with its timer once started or a waiting
 * mark, then the free slots, then the finished drops ready to collect. Init binds the queue and
 * draws it once. Open hooks Refresh to the clock tick so timers count down, and Close unhooks it.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary> The job queue of a producer in its window: the running job with its timer, the waiting ones, the free slots </summary>
public class TaskPanel : MonoBehaviour
{
    [SerializeField] private Text tasks;

    private ComponentJobQueueData jobs;

    public void Init(ComponentJobQueueData _jobs)
    {
        jobs = _jobs;
        Refresh();
    }

    public void Open()
    {
        gameObject.SetActive(true);
        Clocks.OnTick += Refresh;
    }

    public void Close()
    {
        Clocks.OnTick -= Refresh;
        gameObject.SetActive(false);
    }

    public void Refresh()
    {
        if (jobs == null)
            return;
        var lines = new List<string>();
        foreach (var job in jobs.GetJobs())
            lines.Add(job.AsItem.name + (job.IsStarted ? " " + Clocks.SecToTime(job.Timer) : " " + Language.Get("task_waits")));
        // The count has one more place than GetQueueSlots, for the running job: with 2 queue slots
        // and 1 job, 2 free lines show; more jobs than places show none.
        for (int free = jobs.GetQueueSlots() + 1 - jobs.GetJobs().Count; free > 0; free--)
            lines.Add(Language.Get("task_free"));
        foreach (var drop in jobs.GetDrop())
            lines.Add(Language.Get("task_ready", drop.AsItem.name, drop.Count.ToString()));
        tasks.text = string.Join("\n", lines);
    }
}

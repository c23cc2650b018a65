using System.Collections.Generic;
using System.Text;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary> The progress bars of working entities: each running job with the time it has left </summary>
public class UIProgressInterface : WindowBase
{
    [SerializeField] private Text timers;

    private IList<ComponentJobQueueData> jobs = new List<ComponentJobQueueData>();

    public void Show(IList<ComponentJobQueueData> _jobs)
    {
        jobs = _jobs;
        if (Open())
            Refresh();
    }

    public override void OnOpen()
    {
        Clocks.OnTick += Refresh;
    }

    public override void OnClose()
    {
        Clocks.OnTick -= Refresh;
    }

    /// <summary> Shows the timers; closes when no job is left running </summary>
    public void Refresh()
    {
        var text = new StringBuilder();
        foreach (var data in jobs)
        {
            var job = data.GetCurrentJob();
            if (job == null)
                continue;
            var progress = job.Length > 0 ? 1f - (float) job.Timer / job.Length : 1f;
            text.AppendLine(data.Entity.Name + ": " + (job.AsItem != null ? job.AsItem.name : "-") + " "
                            + Clocks.SecToTime(job.Timer) + " (" + Mathf.RoundToInt(progress * 100) + "%)");
        }
        if (text.Length == 0)
            Close();
        else
            timers.text = text.ToString().TrimEnd();
    }
}

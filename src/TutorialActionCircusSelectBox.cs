/*
 * Points the tutorial's UI targets at one box of the targeted circus and then completes.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Quests;

public class TutorialActionCircusSelectBox : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/SelectBox";
    public const string Description = "Выбирает ящик в цикре в UITargets";

    protected override void Begin()
    {
        EntityCircus _circus = GetTarget<EntityCircus>();
        if (_circus == null)
        {
            Debug.LogError("No circus selected");
            // A missing circus only logs an error and completes the step, so the tutorial moves
            // on.
            Complete();
            return;
        }

        Owner.UITargets.Clear();

        // The first ready task wins; otherwise the first task that is not complete is used.
        // Example: with tasks [complete, not complete, ready] the choice is 2, and with nothing
        // ready it is 1. With neither kind, -1 goes to GetBox.
        int index = -1;
        int tentative_index = -1;
        for (int i = 0, count = _circus.Tasks.Length; i < count; i++)
        {
            QuestInfo task = _circus.Tasks[i];
            if (task.ready)
            {
                index = i;
                break;
            }

            if (tentative_index < 0 && task.state != QuestState.Complete)
                tentative_index = i;
        }

        EntityCircusView view = _circus.GetViewComponent<EntityCircusView>();
        EntityCircusBox box = view.GetBox(index >= 0 ? index : tentative_index);

        if (box != null)
        {
            Owner.UITargets.Add(box.gameObject);
            GameCamera.UpdateRestrictions ();
        }

        Complete();
    }
}

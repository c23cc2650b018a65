/*
 * Forces every target that implements IEntityHidden to the IsHidden value, skips other targets,
 * and then completes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionEntityDailyToggle : TutorialAction
{
    public const string Name = "Behaviour/IEntityHidden_Toggle";
    public bool IsHidden;

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            if (!(target is IEntityHidden))
                continue;

            ((IEntityHidden)target).IsForcedHidden = IsHidden;
        }


        Complete();
    }
}

/*
 * Sets the targeted circus's NextAvailable to Clocks.time plus Seconds, for example the current
 * time plus 60 by default, then completes.
 */
using UnityEngine;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;

public class TutorialActionCircusSetCooldown : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/SetCooldown";
    public int Seconds = 60;

    protected override void Begin()
    {
        EntityCircus _circus = GetTarget<EntityCircus>();
        if (_circus == null)
        {
            Debug.LogError("No Circus selected");
            Complete();
            return;
        }
        _circus.NextAvailable = Clocks.time + Seconds;
        Complete();
    }
}

using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary> A scene object that takes items dropped on it from the UI, with an optional drop animation </summary>
    public interface IDropTarget
    {
        GameObject GetTarget();

        /// <summary> The animator that plays the drop, or null when none plays </summary>
        Animator GetAnimator();

        /// <summary> The trigger set on the animator at a drop </summary>
        string GetAnimatorDropTriggerName();
    }
}

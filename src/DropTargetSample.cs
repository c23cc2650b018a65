/*
 * Minimal drop target that reports its own GameObject as the target and returns null for both the
 * animator and the drop trigger name.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

public class DropTargetSample : MonoBehaviour, IDropTarget
{
    public DropTargetSample()
    {
    }

    public GameObject GetTarget()
    {
        return gameObject;
    }

    public Animator GetAnimator()
    {
        return null;
    }

    public string GetAnimatorDropTriggerName()
    {
        return null;
    }
}

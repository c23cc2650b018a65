/*
 * Base component for bubbles, holding the owning group and a rotation hook that subclasses may
 * override.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
    public BubbleGroup Owner { get; set; }

    public virtual void SetRotation(float _angleDegrees) { }
}

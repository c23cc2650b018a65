/*
 * Represents one clearable piece whose state changes play a matching Animator state and notify
 * listeners through OnStateChanged, which the owning object uses to count clears.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ClearableObjectItem : MonoBehaviour
{
    [SerializeField, HideInInspector]
    private Animator anims;
    [HideInInspector]
    public ClearableObject Owner;
    [HideInInspector]
    public Collider Collider;

    public float Life = 0;
    public float DamagePerSecond = 1;

    private ClearState state = ClearState.Uncleared;
    public ClearState State
    {
        get { return state; }
        set
        {
            // Setting the same state again is ignored, so listeners only see real transitions.
            if (state == value)
                return;
            
            var prevState = state;
            state = value;

            string status_name = state.ToString();
            // A state is played only if layer 0 has an Animator state with the enum value's name,
            // but the change and the event happen either way.
            if (anims.HasState(0, Animator.StringToHash(status_name)))
                anims.Play(status_name);

            OnStateChanged.Execute(this, prevState, state);
        }
    }

    public event Action<ClearableObjectItem, ClearState, ClearState> OnStateChanged;

    #region Unity
    void OnEnable()
    {
        Collider.enabled = false;
    }
    #endregion

    #region Data types
    /// <summary>
    /// The numeric order matters, because the owner and the UI treat any value of ClearingEnd or
    /// higher as cleared.
    /// </summary>
    public enum ClearState : byte
    {
        Uncleared = 0,
        Clearing = 1,
        ClearingEnd = 2,
        Cleared = 3,
    }
    #endregion
}

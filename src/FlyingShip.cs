/*
 * Shows a port's ship as a path-following vehicle that opens its port when tapped. Init assigns
 * the port. Taps reach the port's OnSelect only when the ship is available and the port's level is
 * reached. SpeedUp jumps to the path start at higher speed and summons the ship. PathDone then
 * restores normal speed and either reports the return or resets the path flags.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class FlyingShip : Vehicle, IEntityView,  IClickable
{
    /// <summary>
    /// Holds whichever ship ran Awake last.
    /// </summary>
    public static FlyingShip instance;

    [SerializeField] protected ParticleSystem RewardEffect;

    protected virtual EntityPort Port
    {
        get => port;
        set => port = value;
    }

    public float defaultSpeed = 5;
    public float speedUpSpeed = 10;

    public override bool unlocked => Port.Level <= Player.Current.level;
    private EntityPort port;

    protected override void Awake()
    {
        base.Awake();
        Player.OnAfterLoaded += PlayerOnOnAfterLoaded;

        instance = this;
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        Port = _base as EntityPort;
    }

    public void PlayRewardEffect()
    {
        RewardEffect.Play();
    }

    public void StopRewardEffect()
    {
        RewardEffect.Stop();
    }

    protected void OnDestroy()
    {
        Port = null;
        // Removes the Player.OnAfterLoaded handler so it no longer runs on a destroyed ship.
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
    }

    private void PlayerOnOnAfterLoaded(Player player, bool firstLoad)
    {
        // On the first load Start runs again, which stops the reward effect.
        if (firstLoad)
        {
            Start();
        }
    }

    protected override void Start()
    {
        base.Start();

        RewardEffect.Stop();
    }

    public void OnTap()
    {
        if (!Player.Active.IsCurrent() || Port == null) return;

        if (!available || !unlocked) return;

        Port.OnSelect(true);
    }

    protected override void PathBegin(PathData _data)
    {
        ToggleWiggle(false);
        ToggleTilt(false);

        base.PathBegin(_data);
    }
    protected override void PathDone(PathData _data)
    {
        speed = defaultSpeed;
        ToggleWiggle(true);

        // A path that ended while going back leaves the ship unavailable and resets the direction
        // flags; otherwise the return callback runs and taps are enabled again.
        available = !IsGoingBack;

        if (!available)
        {
            IsGoingBack = false;
            IsPathReversed = false;
        }
        else
        {
            OnReturn();
            collider.enabled = true;
        }
    }

    public void SpeedUp(Action onReturn = null)
    {
        speed = speedUpSpeed;
        // Jumps to the first path node before summoning, so the trip always starts from there.
        gameObject.transform.position = path.nodes[0].position;

        Summon(onReturn);
        ReturnTime = -1;
    }
}

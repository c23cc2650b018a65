/*
 * Makes a unit wander inside a yard. On start it either walks the path of a UnitPathMono on
 * AutomaticWalkTarget or roams the area of that target's box collider. Its size and speed are
 * scaled by the entity's "size" and "speed" filter values, and its neighbours are the units of its
 * animal's yard. A tap pauses it, plays a squash-and-stretch scale, and forwards the tap to the
 * parent MapObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;

public class YardUnit : Unit
{
    public GameObject AutomaticWalkTarget;

    protected Collider collider;
    private MapObject view;

    protected override void Awake()
    {
        UseRVO = false;

        base.Awake();
        collider = GetComponent<Collider>();

        // An appearance is built from the prefab only when none exists yet.
        if (appearance == null && appearancePrefab != null)
            SetupAppearance();
    }

    private void Start()
    {
        view = this.GetComponentInParent<MapObject>();
        if (AutomaticWalkTarget)
        {
            UnitPathMono _unitPath = AutomaticWalkTarget.GetComponent<UnitPathMono>();

            if (_unitPath != null)
                MoveAround(_unitPath.Path);
            else
            {
                MapObject _mapObject = AutomaticWalkTarget.GetComponent<MapObject>();
                // A MapObject's collider takes precedence over a BoxCollider on the target, and
                // with neither the unit does not wander.
                BoxCollider _collider = _mapObject != null ? _mapObject.Collider : AutomaticWalkTarget.GetComponent<BoxCollider>();

                if (_collider == null)
                    return;

                MoveAroundGlobal(_collider.GetPoint(), Extensions.xz(_collider.size));
            }
        }
    }

    public void OnTap()
    {
        Pause(2f);
        appearance.OnPause();

        // Over 0.3 seconds the scale passes through wide and flat (1.1, 0.8, 1.1) and then narrow
        // and tall (0.95, 1.1, 0.95) before returning to 1.
        TweenScaleMulti.Begin(appearance.ScalingNode.gameObject, 0.3f, Vector3.one, Vector3.one, new Vector3(1.1f, 0.8f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);

        if (view != null)
            view.OnTap();
    }

    public void Set(Vector3 yardCenter, float yardWidth, float yardHeight)
    {

    }

    protected override float GetHalfSize()
    {
        float size = 0.5f;

        if (View != null)
            size = FilterValues.GetValue(View.Entity.EntityData, "size", size);

        // Without a view the result is 0.5 × 0.5 = 0.25; for example, a size of 2 gives 1.
        return size * 0.5f;
    }

    protected override float GetSpeed()
    {
        float speedFactor = 1f;

        if (View != null)
            speedFactor = FilterValues.GetValue(View.Entity.EntityData, "speed", speedFactor);

        // Without a view the factor stays 1 and the base Speed is used unchanged.
        return speedFactor * Speed;
    }

    protected override List<Unit> GetOthers()
    {
        // The cast requires the view's entity to be an EntityAnimal, and no unit of the yard is
        // filtered out, including this one.
        EntityYard yard = ((EntityAnimal)View.Entity).Yard;

        List<Unit> others = new List<Unit>(yard.Units.Count);
        foreach (var u in yard.Units)
            others.Add(u.unit);

        return others;
    }
}

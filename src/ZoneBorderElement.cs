using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The border of a locked zone: the edges that it does not share with another locked zone, so
/// the locked land is outlined as one. It goes when the zone unlocks.
/// </summary>
public class ZoneBorderElement : MonoBehaviour
{
    public Area Area { get; private set; }

    public List<Bounds> Edges { get; private set; } = new List<Bounds>();

    public void Init(Area _area)
    {
        if (Area != null)
            Area.OnUnlocked -= Refresh;
        Area = _area;
        Area.OnUnlocked += Refresh;
        Refresh(Area.Unlocked);
    }

    private void Refresh(bool _unlocked)
    {
        Edges = _unlocked ? new List<Bounds>() : Area.GetFree(Area.GetNeighbours(AreaManager.instance.Areas.FindAll(_a => !_a.Unlocked)));
        gameObject.SetActive(!_unlocked);
    }
}

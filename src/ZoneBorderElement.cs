using UnityEngine;

/// <summary> The border of a locked zone: shown while the zone is locked, it goes when the zone unlocks </summary>
public class ZoneBorderElement : MonoBehaviour
{
    public Area Area { get; private set; }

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
        gameObject.SetActive(!_unlocked);
    }
}

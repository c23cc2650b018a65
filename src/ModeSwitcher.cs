using UnityEngine;

/// <summary>
/// Shows one of its child objects at a time: the mode is the index of the shown child, and a
/// mode can also be chosen by the child's name. A mode without such a child hides them all.
/// </summary>
public class ModeSwitcher : MonoBehaviour
{
    public int Mode
    {
        set
        {
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(i == value);
        }
    }

    /// <summary> Shows the child of that name </summary>
    public void SetMode(string _name)
    {
        int index = -1;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name == _name)
                index = i;
        }
        Mode = index;
    }
}

public enum SwitchType
{
    OFF,
    ON
}

/// <summary> A switcher of two modes, its children named OFF and ON </summary>
public class EntityModeSwitcher : ModeSwitcher
{
    private SwitchType switchType;

    public new SwitchType Mode
    {
        get { return switchType; }
        set
        {
            switchType = value;
            SetMode(value.ToString());
        }
    }
}

/*
 * Keeps a mode switcher in step with an area's unlock state: while enabled it listens to the
 * area's unlock event and sets the switcher ON when unlocked and OFF otherwise.
 */
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using Pathfinding;
using Sirenix.OdinInspector;
using UnityEngine;

public class EntityModeSwitcherArea : MonoBehaviour
{
    public EntityModeSwitcher Switcher;
    public Area Area;

    private void OnEnable()
    {
        if (Area != null) this.Area.OnUnlocked += OnUnlock;
    }

    private void OnDisable()
    {
        if (Area != null) this.Area.OnUnlocked -= OnUnlock;
    }

    void OnUnlock(bool _unlocked)
    {
        Switcher.Mode = _unlocked ? SwitchType.ON : SwitchType.OFF;
    }
}

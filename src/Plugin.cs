/*
 * Destroys its game object at startup unless the inspector-selected platform bitmask shares a bit
 * with the current platform.
 */
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;
using UnityEngine;

public class Plugin : MonoBehaviour
{
    [SerializeField, BitMask(typeof(PlatformTypes))] private PlatformTypes platforms;

    private void Awake()
    {
        var selected = (int)platforms;
        var current = (int)BundleManager.platform;
        var isActive = (selected & current) > 0;

        if (!isActive) Destroy(this.gameObject);
    }
}

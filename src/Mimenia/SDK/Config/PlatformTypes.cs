using System;

namespace Mimenia.SDK.Config
{
    /// <summary> The platforms a build is made for, one bit each (Plugin keeps objects only for the selected bits) </summary>
    [Flags]
    public enum PlatformTypes
    {
        Android = 1,
        iOS = 2
    }
}

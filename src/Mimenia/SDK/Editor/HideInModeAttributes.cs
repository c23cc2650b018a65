using System;
using UnityEngine;

namespace Mimenia.SDK.Editor
{
    /// <summary> The inspector hides the field while the editor is not playing </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInEditorAttribute : PropertyAttribute
    {
    }

    /// <summary> The inspector hides the field while the game is playing </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInPlayAttribute : PropertyAttribute
    {
    }
}

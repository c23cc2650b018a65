using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary> Finds the GUI's elements of the kind T (for example windows), shown or hidden, under the GUIManager </summary>
    public static class GUIElement<T> where T : Component
    {
        public static U GetElement<U>() where U : T
        {
            return GUIManager.Instance != null ? GUIManager.Instance.GetComponentInChildren<U>(true) : null;
        }
    }
}

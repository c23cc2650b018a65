using System;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary> Tells the windows about the drags of recipe icons </summary>
    public static class UIEventManager
    {
        /// <summary> A recipe (item id) is being dragged </summary>
        public static event Action<int> OnRecipeDragStart;
        /// <summary> The drag of the recipe ended; true when it was cancelled </summary>
        public static event Action<int, bool> OnRecipeeDragEnd;

        public static void RecipeDragStart(int _recipeId)
        {
            OnRecipeDragStart.Execute(_recipeId);
        }

        public static void RecipeDragEnd(int _recipeId, bool _isCanceled)
        {
            OnRecipeeDragEnd.Execute(_recipeId, _isCanceled);
        }
    }

    /// <summary> An element of a GUIList </summary>
    public class GUIItem : MonoBehaviour
    {
        public static readonly Color GoodColor = new Color(0.3f, 0.85f, 0.3f, 1f);
        public static readonly Color BadColor = new Color(1f, 0.25f, 0.25f, 1f);
        public static readonly Color WarningColor = new Color(1f, 0.8f, 0f, 1f);

        /// <summary> Its place in the list </summary>
        public int index;

        /// <summary> Readies the element for new content </summary>
        public virtual void Init()
        {
            gameObject.SetActive(true);
        }

        /// <summary> Releases the element </summary>
        public virtual void Deinit()
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Static GameObject helpers. One sets a list of objects to an active state, touching only those
 * not already in it. The other destroys every GameObject carrying component T in go's hierarchy,
 * including go itself and inactive children.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.Tools
{
    public static class Helper
    {
        public static void SetActiveGameObjects(IList<GameObject> objects, bool active)
        {
            foreach (GameObject go in objects)
                if (go.activeSelf != active)
                    go.SetActive(active);
        }

        public static void DestroyChildsOfGameObject<T>(GameObject go) where T : MonoBehaviour
        {
            T[] children = go.GetComponentsInChildren<T>(true);
            for (int i = 0; i < children.Length; i++)
                Object.Destroy(children[i].gameObject);
        }
    }
}

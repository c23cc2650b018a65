/*
 * Writes fixed counter texts into a storage label for its initial and incremented states.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnowSwipeAnimManager : MonoBehaviour
{
[SerializeField] Text storageCount;
public void InitCount()
{
        storageCount.text="44/80";
}
public void IncrementCount()
{
        storageCount.text="45/80";
}
}

using UnityEngine;

/// <summary> The marker under the map object that a window works on </summary>
public class SelectionHighlight : MonoBehaviour
{
    private static SelectionHighlight created;

    public static SelectionHighlight instance => created != null ? created : (created = new GameObject("SelectionHighlight").AddComponent<SelectionHighlight>());

    /// <summary> Puts the marker under _target, sized to it; _animate pops it up </summary>
    public void ShowHighlight(MapObject _target, bool _animate)
    {
        transform.SetParent(_target.transform, false);
        transform.localPosition = Vector3.zero;
        gameObject.SetActive(true);
        Vector3 size = new Vector3(_target.MapSize.x, 1f, _target.MapSize.z);
        if (_animate)
        {
            transform.localScale = Vector3.zero;
            TweenScale.Begin(gameObject, 0.2f, size);
        }
        else
            transform.localScale = size;
    }

    public void HideHighlight()
    {
        transform.SetParent(null, false);
        gameObject.SetActive(false);
    }
}

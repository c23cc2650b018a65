using UnityEngine;

/// <summary> The mark over the zone that the player is buying </summary>
public class AreaHighlight : MonoBehaviour
{
    public static AreaHighlight instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    /// <summary> Covers the zone </summary>
    public void ShowHighlight(Area _area)
    {
        transform.position = _area.Center;
        transform.localScale = _area.Size;
        gameObject.SetActive(true);
    }

    public void HideHighlight()
    {
        gameObject.SetActive(false);
    }
}

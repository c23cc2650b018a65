/*
 * Handles a tap, from a UI pointer click or a direct OnTap call. If onClick is set it runs;
 * otherwise OnTap is sent to the nearest parent MapObject. After either, soundReaction is played
 * if it is not empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BubbleButton : Bubble, IPointerClickHandler, IClickable
{
    public System.Action onClick = null;
    public string soundReaction;

    public void OnTap()
    {
        if (onClick != null)
        {
            onClick();
        }
        else
        {
            MapObject parent = GetComponentInParent<MapObject>();

            if (parent != null)
            {
                parent.SendMessage("OnTap");
            }
        }

        if (!string.IsNullOrEmpty(soundReaction))
            AudioController.Play(soundReaction);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }
}

/*
 * Groups bubbles so they can be filtered by type, hidden through Bubbles, and rescaled every frame
 * from the camera zoom.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleGroup : MonoBehaviour
{
    public Bubble[] bubbles;

    Transform trans;

    public void Hide(float _time = 0)
    {
        Bubbles.Hide(this, _time);
    }

    void Awake()
    {
        trans = transform;
    }

    public List<T> GetBubbles<T>() where T : Bubble
    {
        var list = new List<T>();
        // The loop runs from the last element down, so the list holds matches in reverse array
        // order.
        for (int i = bubbles.Length - 1; i >= 0; i--)
        {
            var bubble = bubbles[i] as T;
            if (bubble != null)
                list.Add(bubble);
        }
        return list;
    }
    void LateUpdate()
    {
        UpdateScale(GameCamera.instance.zoom);
    }

    private void UpdateScale(float _zoom)
    {
        // Maps zoom to scale. Zoom 0 gives 0.8 and zoom 1 gives 2.2; negative zoom is clamped to
        // 0.
        _zoom = 0.8f + 1.4f * Mathf.Max(0f, _zoom);
        Vector3 scale = new Vector3(_zoom, _zoom, _zoom);
        if (trans.parent != null)
        {
            scale = Vector3.Scale(scale, trans.parent.lossyScale.Sign());
        }

        trans.localScale = scale;
    }
}

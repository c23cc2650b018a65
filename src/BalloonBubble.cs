/*
 * Shows a balloon with one of three sprites picked at random and floats it straight up in local
 * space at 3 units per second. Reset restarts the rise from the local origin. StopBaloon halts the
 * rise and removes only this component.
 */
using UnityEngine;
using System.Collections;

public class BalloonBubble : Bubble
{
    public SpriteRenderer image;
    public Sprite[] sprite = new Sprite[3];

    private IEnumerator MoveUp()
    {
        Transform trans = transform;
        Vector3 curPos = Vector3.zero;

        for (; ; )
        {
            curPos.x = 0.0f;
            curPos.z = 0.0f;
            curPos.y += 3.0f * Time.deltaTime;
            trans.localPosition = curPos;
            yield return null;
        }
    }

    public void Reset()
    {
        // The int overload of Random.Range excludes its upper bound, so only indices 0 to 2 are
        // picked.
        image.sprite = sprite[Random.Range(0, 3)];        
        StopCoroutine("MoveUp");
        StartCoroutine("MoveUp");
    }

    public void StopBaloon()
    {
        StopCoroutine("MoveUp");
        Destroy(this);
    }
}

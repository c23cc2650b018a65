using UnityEngine;

/// <summary> Tweens the local scale through a row of scales, each step taking an equal share of the time </summary>
public class TweenScaleMulti : UITweener
{
    public Vector3[] scales = { Vector3.one };

    protected override void OnUpdate(float _t)
    {
        if (scales.Length == 1)
        {
            transform.localScale = scales[0];
            return;
        }
        float position = _t * (scales.Length - 1);
        int step = Mathf.Min((int) position, scales.Length - 2);
        transform.localScale = Vector3.Lerp(scales[step], scales[step + 1], position - step);
    }

    public static TweenScaleMulti Begin(GameObject _go, float _duration, params Vector3[] _scales)
    {
        var tween = _go.GetComponent<TweenScaleMulti>() ?? _go.AddComponent<TweenScaleMulti>();
        tween.scales = _scales;
        tween.Restart(_duration);
        return tween;
    }
}

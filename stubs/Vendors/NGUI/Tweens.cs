// Stand-in for the NGUI tweening scripts (global namespace): UITweener, TweenScale, TweenColor and
// EventDelegate. A tween moves its value from `from` to `to` over `duration` seconds, one step per
// frame in Update with Time.deltaTime. PlayForward/PlayReverse set the direction and enable it; a
// "Once" tween disables itself at its end and runs onFinished. A tween that was added but never
// played disables itself on its first frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    /// <summary>When true the delegate is removed from its list after it has run once.</summary>
    public bool oneShot;

    private readonly Callback callback;

    public EventDelegate(Callback _callback)
    {
        callback = _callback;
    }

    public void Execute()
    {
        callback?.Invoke();
    }

    public static void Execute(List<EventDelegate> _list)
    {
        if (_list == null) return;
        foreach (var del in _list.ToArray())
        {
            if (del == null) continue;
            if (del.oneShot) _list.Remove(del);
            del.Execute();
        }
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseInOut }

    public enum Style { Once }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float factor;
    private float direction = 1f;
    private bool playing;

    public void PlayForward() => Play(true);

    public void PlayReverse() => Play(false);

    public void Play(bool _forward)
    {
        direction = _forward ? 1f : -1f;
        playing = true;
        enabled = true;
    }

    /// <summary>Jumps to the start of the current direction: `from` forwards, `to` in reverse.</summary>
    public void ResetToBeginning()
    {
        factor = direction < 0 ? 1f : 0f;
        Sample(factor);
    }

    public void SetOnFinished(EventDelegate _del)
    {
        onFinished.Clear();
        onFinished.Add(_del);
    }

    protected virtual void Update()
    {
        if (!playing)
        {
            enabled = false;
            return;
        }

        factor += direction * (duration > 0f ? Time.deltaTime / duration : 1f);

        if (factor >= 1f || factor <= 0f)
        {
            Finish();
            return;
        }

        Sample(factor);
    }

    private void Finish()
    {
        factor = Mathf.Clamp01(factor);
        Sample(factor);
        playing = false;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    /// <summary>Starts a fresh forward run from the current value; a zero duration ends at once.</summary>
    protected void Restart(float _duration)
    {
        duration = _duration;
        factor = 0f;
        PlayForward();
        if (_duration > 0f) return;
        factor = 1f;
        Finish();
    }

    private void Sample(float _factor)
    {
        OnUpdate(Ease(_factor));
    }

    private float Ease(float _t)
    {
        switch (method)
        {
            case Method.EaseInOut: return _t * _t * (3f - 2f * _t);
            default: return _t;
        }
    }

    /// <summary>Applies the eased progress (0 = from, 1 = to).</summary>
    protected abstract void OnUpdate(float _t);
}

/// <summary>Tweens the local scale of its transform.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get => transform.localScale;
        set => transform.localScale = value;
    }

    protected virtual void Awake()
    {
        from = to = value;
    }

    protected override void OnUpdate(float _t)
    {
        value = from + (to - from) * _t;
    }

    public static TweenScale Begin(GameObject _go, float _duration, Vector3 _scale)
    {
        var tween = _go.GetComponent<TweenScale>() ?? _go.AddComponent<TweenScale>();
        tween.from = tween.value;
        tween.to = _scale;
        tween.Restart(_duration);
        return tween;
    }
}

/// <summary>
/// Tweens the colour of the first other component on its object that has a `color` of type Color
/// (Image, Text, RawImage, SpriteRenderer...); with none it only keeps the value.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private Component target;
    private Func<Color> getColor;
    private Action<Color> setColor;
    private Color held = Color.white;

    public Color value
    {
        get
        {
            FindTarget();
            return getColor != null ? getColor() : held;
        }
        set
        {
            FindTarget();
            held = value;
            setColor?.Invoke(value);
        }
    }

    protected virtual void Awake()
    {
        from = to = value;
    }

    private void FindTarget()
    {
        if (getColor != null && target != null) return;
        getColor = null;
        setColor = null;
        foreach (var component in GetComponents<Component>())
        {
            if (component == null || component is UITweener) continue;
            var type = component.GetType();
            var property = type.GetProperty("color", typeof(Color));
            var field = type.GetField("color");
            if (property != null && property.CanRead && property.CanWrite)
            {
                getColor = () => (Color)property.GetValue(component);
                setColor = _c => property.SetValue(component, _c);
            }
            else if (field != null && field.FieldType == typeof(Color))
            {
                getColor = () => (Color)field.GetValue(component);
                setColor = _c => field.SetValue(component, _c);
            }
            else continue;

            target = component;
            return;
        }
    }

    protected override void OnUpdate(float _t)
    {
        value = new Color(from.r + (to.r - from.r) * _t, from.g + (to.g - from.g) * _t,
            from.b + (to.b - from.b) * _t, from.a + (to.a - from.a) * _t);
    }

    public static TweenColor Begin(GameObject _go, float _duration, Color _color)
    {
        var tween = _go.GetComponent<TweenColor>() ?? _go.AddComponent<TweenColor>();
        tween.from = tween.value;
        tween.to = _color;
        tween.Restart(_duration);
        return tween;
    }
}

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short text that floats up over the screen and fades, such as the level that a locked
/// building needs. It is only a hint: it holds no window queue.
/// </summary>
public class SoaringText : WindowBase, IHintWindow
{
    [SerializeField]
    private Text text;

    public static SoaringText instance => GUIManager.Instance != null ? GUIManager.Instance.GetWindow<SoaringText>() : null;

    /// <summary> Shows the level that is needed, for _lifeTime seconds </summary>
    public void Init(int _level, float _lifeTime = 2f)
    {
        Init(Language.Get("soaring_level", _level.ToString()), _lifeTime);
    }

    /// <summary> Shows the text for _lifeTime seconds; a new text replaces the one shown </summary>
    public void Init(string _text, float _lifeTime = 2f)
    {
        if (!Open())
            return;
        text.text = _text;
        StopAllCoroutines();
        this.CallTimeout(Close, _lifeTime);
    }
}

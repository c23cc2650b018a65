/*
 * Shows an item icon with an optional count label, a grey material when inactive, and a small
 * press-scale effect. Each Init overload reduces its input to a database entry or a sprite plus a
 * text and a colour, and most of them funnel into the (DatabaseEntry, Color, string, bool)
 * overload. Pointer down scales the click target up. Pointer up scales it back and, if the release
 * counts as a tap, calls the OnTapCustom subscribers or else opens the item hint window. Awake
 * must run before any Init because it fills in the panel and click-target fallbacks that Init
 * uses.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;
using Mimenia.SDK;
using UnityEngine.EventSystems;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

/// <summary> Префаб иконки предмета </summary>
public class ItemPrefab : GUIItem, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old lower-case field names when the
    /// serialized name changes.
    /// </summary>
    [FormerlySerializedAs("countText")]
    [SerializeField]
    [Tooltip("Текст с количеством предметов")]
    protected Text CountText;

    [FormerlySerializedAs("image")]
    [SerializeField]
    [Tooltip("Иконка предмета")]
    protected Image Image;

    /// <summary>
    /// When this is left empty, Awake substitutes the Image's transform, so the press effect still
    /// plays on the icon.
    /// </summary>
    [FormerlySerializedAs("clickTarget")]
    [SerializeField]
    [Tooltip("Объект, который будет визуально реагировать на клик. Можно оставить null чтобы клик не было видно")]
    protected Transform ClickTarget;

    /// <summary>
    /// When empty, Awake uses the count text's own GameObject, so hiding the panel hides the text
    /// itself.
    /// </summary>
    [FormerlySerializedAs("countPanel")]
    [SerializeField]
    [Tooltip("Панель с текстом количества предметов. Если не указана - панелью считается сам объект с текстом")]
    protected GameObject CountPanel;

    [Tooltip("Показывать подсказку по предмету")]
    [SerializeField]
    protected bool showHint;

    /// <summary> Данные об этом предмете </summary>
    public DatabaseEntry Entry { get; protected set; }

    /// <summary> ID этого предмета </summary>
    public int EntryID
    {
        get
        {
            // Returns -1 when no entry is set, for example after an Init that was given only a
            // sprite or a null item.
            return Entry != null ? Entry.id : -1;
        }
    }

    private TweenScale _iconScaleTweener;

    public event Action<ItemPrefab> OnTapCustom;

    /// <summary>
    /// Starts true, and Awake applies the normal material directly, so the field and the material
    /// match from the start.
    /// </summary>
    private bool _active = true;

    /// <summary> Включен ли данный компонент (показать серый вместо цветного) <para> Название метода OnEnable() занято, выбрано латинское существительное </para> </summary>
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            // Only a real change reaches SetActive, so repeated assignments of the same value do
            // not swap the material again.
            if (_active == value)
            {
                return;
            }

            SetActive(value);
            _active = value;
        }
    }

    public TweenScale iconScaleTweener
    {
        get
        {
            // Built lazily on first use: it reuses a TweenScale already on ClickTarget, or adds
            // one that plays once from scale 1 to 1.2 over 0.15 s with ease-in-out. It stays null
            // when there is no ClickTarget, and the Play methods then do nothing.
            if (_iconScaleTweener == null && ClickTarget != null)
            {
                _iconScaleTweener = ClickTarget.GetComponent<TweenScale>();
                if (_iconScaleTweener == null)
                {
                    _iconScaleTweener = ClickTarget.gameObject.AddComponent<TweenScale>();
                    _iconScaleTweener.method = UITweener.Method.EaseInOut;
                    _iconScaleTweener.from = Vector3.one;
                    _iconScaleTweener.to = Vector3.one * 1.2f;
                    _iconScaleTweener.duration = 0.15f;
                    _iconScaleTweener.style = UITweener.Style.Once;
                    _iconScaleTweener.SetOnFinished(new EventDelegate(OnTweenerFinished) {oneShot = false});
                }
            }

            return _iconScaleTweener;
        }
    }

    private void OnTweenerFinished()
    {

    }

    /// <summary> Требует TweenScale </summary>
    protected void PlayForward(bool _instant = false)
    {
        if (iconScaleTweener == null)
        {
            return;
        }

        // The instant path sets the reverse direction first, so ResetToBeginning snaps to the
        // enlarged end. It then disables the tweener so nothing animates afterwards.
        if (_instant)
        {
            iconScaleTweener.PlayReverse();
            iconScaleTweener.ResetToBeginning();
            iconScaleTweener.enabled = false;
        }
        else
        {
            iconScaleTweener.PlayForward();
        }
    }

    /// <summary> Требует TweenScale </summary>
    protected void PlayReverse(bool _instant = false)
    {
        if (iconScaleTweener == null)
        {
            return;
        }

        // This mirrors PlayForward: setting the forward direction first makes ResetToBeginning
        // snap back to scale 1 with no animation.
        if (_instant)
        {
            iconScaleTweener.PlayForward();
            iconScaleTweener.ResetToBeginning();
            iconScaleTweener.enabled = false;
        }
        else
        {
            iconScaleTweener.PlayReverse();
        }
    }

    /// <summary>
    /// CountText and Image must be assigned in the inspector, because these fallbacks dereference
    /// them.
    /// </summary>
    protected virtual void Awake()
    {
        if (CountPanel == null)
        {
            CountPanel = CountText.gameObject;
        }

        if (ClickTarget == null)
        {
            ClickTarget = Image.transform;
        }

        SetActive(true);
    }

    /// <summary> Использовать только в редакторе! </summary>
    protected virtual void Reset()
    {

    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {

    }

    /// <summary> Выключить/выключить цветность иконки </summary>
    protected virtual void SetActive(bool _isActive)
    {
        // An inactive icon uses the grayscale material and an active one the normal UI material;
        // the sprite itself is left unchanged.
        Image.material = Materials.Get(_isActive ? MaterialType.UINormal : MaterialType.Grayscale);
    }

    public void SetImage(Sprite _sprite)
    {
        Image.sprite = _sprite;
    }

    /// <summary>
    /// Calls the base Init and animates the scale back to normal. A null entry clears the sprite.
    /// The count panel is shown only for non-empty text, and Color.clear means the text keeps its
    /// current colour.
    /// </summary>
    public virtual void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
    {
        Init();

        PlayReverse();

        Active = _isActive;

        Entry = _entry;

        Image.sprite = _entry != null ? _entry.icon : null;

        CountPanel.gameObject.SetActive(!String.IsNullOrEmpty(_text));

        CountText.text = _text ?? string.Empty;

        if (_color != Color.clear)
        {
            CountText.color = _color;
        }
    }

    public void Init(DatabaseEntry _entry, string _text = null, bool _isActive = true)
    {
        Init(_entry, Color.white, _text, _isActive);
    }

    public virtual void Init(DatabaseEntry _entryData, int _needed, int _owned, bool _isActive = true)
    {
        // If needed plus owned is at least 200, only the needed number is shown. For example,
        // needed 150 and owned 60 shows "150". Needed 5 and owned 3 shows "3/5" in BadColor
        // because 3 < 5.
        bool showNeededOnly = _needed + _owned >= 200;
        Init(_entryData, _owned >= _needed ? GoodColor : BadColor, !showNeededOnly ? string.Format("{0}/{1}", _owned, _needed) : _needed.ToString(), _isActive);
    }

    public void Init(Item _item, bool _showWithOwnedCount = false, bool _isActive = true)
    {
        if (_item == null)
        {
            // A null item still resets the icon: the sprite is cleared and the label shows "?" in
            // white.
            Init((DatabaseEntry)null, "?", _isActive);
            return;
        }

        // Forwards the item's data and count to the ItemData overload.
        Init(_item.Data, _item.Count, _showWithOwnedCount, _isActive);
    }

    [Obsolete("Use Init(DatabaseEntry _entityData, string _text = null) instead")]
    public void Init(int _itemId, string _text = null)
    {
        Init(ItemDatabase.instance[_itemId], _text, true);
    }

    public void Init(ItemData _itemData, int _count, bool _showWithOwnedCount = false, bool _isActive = true)
    {
        if (_itemData == null)
        {
            Init((DatabaseEntry)null, "?", _isActive);
            return;
        }

        if (_showWithOwnedCount)
        {
            // The owned amount comes from the current player's inventory, and the given count
            // becomes the needed amount in the needed/owned overload.
            int own = Player.Current.Items.ItemCount(_itemData.id);
            Init(_itemData, _count, own, _isActive);
        }
        else
        {
            Init(_itemData, Color.white, _count.ToString(), _isActive);
        }

    }

    /// <summary>
    /// This sprite path leaves Entry, Active and the count panel unchanged. Empty text keeps
    /// whatever label was there before.
    /// </summary>
    public virtual void Init(Sprite _sprite, string _text = null)
    {
        Init();

        Image.sprite = _sprite;

        if (CountText == null || string.IsNullOrEmpty(_text))
        {
            return;
        }

        CountText.text = _text;
    }

    public void Init(Sprite _sprite, Color _color, string _text = null)
    {
        Init(_sprite, _text);

        // Color.clear keeps the existing text colour, just as in the entry-based overload.
        if (_color != Color.clear)
        {
            CountText.color = _color;
        }
    }

    public virtual void ShowHint()
    {
        if (!showHint || Entry == null)
        {
            return;
        }
        switch (Entry.Type)
        {
            // Entities always get a hint window anchored to this icon.
            case EntryTypes.Entity:
                GUIManager.Instance.GetWindow<UIItemHint>().Init((EntityData)Entry, transform);
                break;
            case EntryTypes.Item:
                ItemData iData = (ItemData)Entry;
                // Items only get a hint when their category is above Resource (plain goods).
                if (iData.Category > ItemCategory.Resource)
                {
                    GUIManager.Instance.GetWindow<UIItemHint>().Init(iData, transform);
                }
                break;
        }
    }

    public virtual void HideHint()
    {
        GUIManager.Instance.CloseWindow<UIItemHint>();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // An inactive icon ignores presses completely: no scale effect and no tap.
        if (!Active)
        {
            return;
        }

        PlayForward();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (!Active)
        {
            return;
        }
        PlayReverse();

        // A release counts as a tap only when no drag happened and the pointer is still over the
        // pressed object or one of its children. Subscribers to OnTapCustom replace the default
        // hint.
        if (!eventData.dragging && eventData.pointerEnter != null && eventData.pointerPress != null && eventData.pointerEnter.transform.IsChildOf(eventData.pointerPress.transform))
        {
            if (OnTapCustom == null)
            {
                ShowHint();
            }
            else
            {
                OnTapCustom(this);
            }
        }
    }
}

using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A counter of the HUD for one item. It follows the effects of the item's changes, counting up or
/// down to the stored count, and tells when it gets there.
/// </summary>
public class UIItemCountSlider : MonoBehaviour
{
    /// <summary> The counter reached the count shown in the item </summary>
    public static event Action<Item> OnAnimationEnd;

    public int ItemId;
    [SerializeField] private Text count;
    [SerializeField] private float animationTime = 0.5f;

    private int shown;
    private Coroutine running;

    private void OnEnable()
    {
        PlayerItems.OnItemEffect += OnItemEffect;
        Player.OnLoaded += OnLoaded;
        if (Player.Current != null && Player.Current.Items != null)
            Show(Player.Current.Items.ItemCount(ItemId));
    }

    private void OnDisable()
    {
        PlayerItems.OnItemEffect -= OnItemEffect;
        Player.OnLoaded -= OnLoaded;
    }

    private void OnLoaded(Player _player, bool _isFirstLoad)
    {
        Show(_player.Items.ItemCount(ItemId));
    }

    private void Show(int _value)
    {
        shown = _value;
        count.text = _value.ToString();
    }

    private void OnItemEffect(PlayerItems.OnItemUpdateStack _effect)
    {
        if (_effect.Id != ItemId)
            return;
        int target = Player.Current.Items.ItemCount(ItemId);
        if (_effect.Type == DisplayType.Hidden)
        {
            Show(target);
            OnAnimationEnd.Execute(new Item(ItemId, target));
            return;
        }
        this.StartCoroutine(Animate(target), ref running);
    }

    private IEnumerator Animate(int _target)
    {
        int from = shown;
        for (float time = 0f; time < animationTime; time += Time.deltaTime)
        {
            Show(Mathf.RoundToInt(Mathf.Lerp(from, _target, time / animationTime)));
            yield return null;
        }
        Show(_target);
        running = null;
        OnAnimationEnd.Execute(new Item(ItemId, _target));
    }
}

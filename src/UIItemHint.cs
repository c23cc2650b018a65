/*
 * Builds one text from an entry's localized name, an optional extra text, and a recipe's
 * components and time, then opens the window. Each short Init overload passes its argument to the
 * full Init, which writes the text. Awake makes sure a Text exists for Init to write to.
 */
using System.Text;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary> The hint over an item icon: its name, and for a recipe what it takes and how long </summary>
public class UIItemHint : WindowBase, IHintWindow
{
    [SerializeField] private Text text;

    protected override void Awake()
    {
        base.Awake();
        // With no Text assigned, a child label is made so that Init always has a target.
        if (text == null)
        {
            var label = new GameObject("Text");
            label.transform.SetParent(transform, false);
            text = label.AddComponent<Text>();
        }
    }

    public void Init(EntityData _entity, Transform _target)
    {
        Init(_entity, null, null, _target);
    }

    public void Init(ItemData _item, Transform _target)
    {
        Init(_item, null, null, _target);
    }

    public void Init(Item _item, Transform _target)
    {
        Init(_item.Data, null, null, _target);
    }

    public void Init(ItemCraftData _recipe, Transform _target, bool _showTime)
    {
        // A recipe's hint is titled with the item the recipe makes.
        Init(_recipe.Item.Data, null, _recipe, _target, _showTime);
    }

    /// <summary> A hint of the entry with an optional text and recipe </summary>
    public void Init(DatabaseEntry _entry, string _text, ItemCraftData _recipe, Transform _target, bool _showTime = true)
    {
        var hint = new StringBuilder();
        if (_entry != null)
            hint.Append(_entry.name.Localize());
        if (!string.IsNullOrEmpty(_text))
            hint.Append(hint.Length > 0 ? "\n" : string.Empty).Append(_text);
        if (_recipe != null)
        {
            foreach (var component in _recipe.Components)
                hint.Append("\n").Append(component.Data.name.Localize()).Append(" x").Append((int) component.Count);
            if (_showTime)
                hint.Append("\n").Append(Clocks.SecToTime(_recipe.Time));
        }
        text.text = hint.ToString();
        Open();
    }
}

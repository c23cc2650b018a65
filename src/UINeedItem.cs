using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary> A window that shows the items something needs, with the owned counts, and an OK button </summary>
public class UINeedItem : WindowBase
{
    [SerializeField] private GUIList needed;
    [SerializeField] private Text neededLabel;
    [SerializeField] private Button okButton;

    protected IList<Item> needItems = new List<Item>();
    protected StatisticTag Tag;
    protected GameObject Source;

    protected override void Awake()
    {
        base.Awake();
        okButton.onClick.AddListener(OkButtonClick);
    }

    /// <summary> Shows the needed items; pObj is where the payment's effects start </summary>
    public virtual void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        needItems = items;
        Tag = pTag;
        Source = pObj;
        needed.Clear();
        var names = new List<string>();
        foreach (var item in items)
        {
            var prefab = needed.GetItem<ItemPrefab>();
            prefab.Init(item, true);
            prefab.name = item.Data.name;
            names.Add(item.Data.name + " " + (int) item.Count);
        }
        neededLabel.text = string.Join(", ", names);
    }

    /// <summary> Pays the needed items and closes </summary>
    public virtual void OkButtonClick()
    {
        Payment.Pay(needItems, Tag, Close, null, Source);
    }
}

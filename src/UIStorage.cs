using System.Collections.Generic;
using System.Text;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The storage window: shows the room taken and the items that did not fit, and extends the room
/// for the content's price.
/// </summary>
public class UIStorage : WindowBase
{
    [SerializeField] private Text capacity;
    [SerializeField] private Text items;
    [SerializeField] private Button extendButton;
    [SerializeField] private Button closeButton;

    private List<Item> waiting = new List<Item>();

    protected override void Awake()
    {
        base.Awake();
        extendButton.onClick.AddListener(OnExtend);
        closeButton.onClick.AddListener(Close);
    }

    public static void Extend(Item _item)
    {
        Extend(new[] { _item });
    }

    /// <summary> Opens the window for the items that found no room </summary>
    public static void Extend(IList<Item> _items)
    {
        var window = GUIManager.Instance.GetWindow<UIStorage>();
        window.waiting = new List<Item>(_items);
        window.Open();
        window.Refresh();
    }

    private void OnExtend()
    {
        Payment.Pay(ItemDatabase.instance.storageExtendPrice, StatisticTag.STORAGE, () =>
        {
            Player.Current.Items.ExtendStorage();
            Refresh();
        }, null, gameObject);
    }

    private void Refresh()
    {
        var playerItems = Player.Current.Items;
        capacity.text = playerItems.StorageUsed + "/" + playerItems.Capacity;
        var text = new StringBuilder();
        foreach (var item in waiting)
            text.AppendLine(item.ToString());
        items.text = text.ToString();
    }
}

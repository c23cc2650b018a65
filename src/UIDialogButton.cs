/*
 * Sets up one dialog button from its Data: the label, an optional item icon with its count, and a
 * click listener built by the owning dialog from OnPressed. When CallOnClose is set, the same
 * action is also added to the dialog's close callback, so it runs when the dialog closes as well.
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIDialogButton : UIDialogPart
{
    public Button Button;
    public Text Text;
    public GameObject ItemPanel;
    public Image ItemIcon;
    public Text ItemCount;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var info = (Data)_data;

        if (info.CallOnClose && info.OnPressed != null)
        {
            _onClosed += () => info.OnPressed();
        }

        // Clears old listeners first so that a reused button does not keep handlers from earlier
        // dialogs.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(_owner.ExecuteAndClose(info.OnPressed));
        if (Text != null)
        {
            Text.text = info.Text;
        }

        // The item panel is hidden whenever there is no item to show.
        ItemPanel.SetActive(info.Item != null);
        if (info.Item != null)
        {
            ItemIcon.sprite = info.Item.Data.icon;
            ItemCount.text = info.Item.Count.ToString();
        }
    }

    public abstract class Data : UIDialog.Data
    {
        public string Text;
        public Action OnPressed;
        public bool CallOnClose;
        public Item Item;

        public Data(string _text, Action _onPressed = null, bool _callOnClose = false, Item _itemDisplay = null)
        {
            Text = _text;
            OnPressed = _onPressed;
            CallOnClose = _callOnClose;
            Item = _itemDisplay;
        }
    }
}

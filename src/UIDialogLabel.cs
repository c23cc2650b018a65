/*
 * Fills the dialog's text from a Label or an ItemList and hides it when empty; for an ItemList it
 * also fills the optional Items list with one "name xCount" line per item.
 */
using System;
using UnityEngine.UI;

/// <summary> The dialog's line of text, for Label and the message of ItemList </summary>
public class UIDialogLabel : UIDialogPart
{
    public Text Text;
    public GUIList Items;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var list = _data as UIDialog.ItemList;
        // Any data that is not an ItemList is cast to Label.
        Text.text = list != null ? list.Message : ((UIDialog.Label) _data).Text;
        Text.gameObject.SetActive(!string.IsNullOrEmpty(Text.text));
        if (Items == null)
            return;
        Items.Clear(list != null && list.Items != null ? list.Items.Count : 0);
        for (int i = 0; list != null && list.Items != null && i < list.Items.Count; i++)
        {
            var line = Items.GetItem<Text>(i);
            line.text = list.Items[i].Data.name + " x" + list.Items[i].Count;
        }
    }
}

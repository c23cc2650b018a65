/*
 * Data types that choose which dialog part to show. UIDialog maps each concrete type to a prefab.
 * The three button colors share fields with their base, as does ItemListBuy, and differ only in
 * type. ButtonConfirm passes no text.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public partial class UIDialog : WindowBase
{
	public abstract class Data
	{
	}

	public class ButtonBlue : UIDialogButton.Data
	{
		public ButtonBlue(string _text, System.Action _onPressed = null, bool _callOnClose = false, Item _itemDisplay = null)
			: base(_text, _onPressed, _callOnClose, _itemDisplay) { }
	}

	public class ButtonDefault : UIDialogButton.Data
	{
		public ButtonDefault(string _text, System.Action _onPressed = null, bool _callOnClose = false, Item _itemDisplay = null)
			: base(_text, _onPressed, _callOnClose, _itemDisplay) { }
	}

	public class ButtonRed : UIDialogButton.Data
	{
		public ButtonRed(string _text, System.Action _onPressed = null, bool _callOnClose = false, Item _itemDisplay = null)
			: base(_text, _onPressed, _callOnClose, _itemDisplay) { }
	}


	public class ItemListBuy : ItemList
	{
		public ItemListBuy(IList<Item> _items, string _message = null)
			: base(_items, _message) { }
	}

	public class ButtonConfirm : UIDialogButton.Data
	{
		public ButtonConfirm(System.Action _onPressed = null, bool _callOnClose = false, Item _itemDisplay = null)
			: base(null, _onPressed, _callOnClose, _itemDisplay) { }
	}
}

/*
 * A dialog window built from a list of Data elements, where each element's concrete type selects a
 * UIDialogPart prefab through the links table. Init deactivates every part in use, moves it to a
 * pool, sets the title, then pulls one part per element in order before opening. Pull reuses a
 * pooled part of the same type or instantiates a new one. It passes onClose by reference so a
 * part's Init can change it. Show overloads build the element list, ShowQueued defers the same
 * call through the GUI manager's queue, and OnClose runs the cancel callback once.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;
using UnityEngine.Events;


public partial class UIDialog : WindowBase
{
	[SerializeField]
	private Text titleText;
	[SerializeField]
	private Transform elementPanel;
	[SerializeField]
	private Transform buttonPanel;
	[SerializeField]
	private Button closeButton;
	private System.Action onClose;

	[SerializeField]
	private TypeLink[] links = new TypeLink[0];

	[SerializeField]
	private List<TypeLink> existing = new List<TypeLink>();

	private List<TypeLink> pool = new List<TypeLink>();

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(Close);
	}

	private void PushEverything()
	{
		foreach (TypeLink link in existing)
		{
			link.Prefab.gameObject.SetActive(false);
		}
		pool.AddRange(existing);
		existing.Clear();
	}

	private UIDialogPart Pull(Data _data)
	{
		System.Type type = _data.GetType();
		UIDialogPart prefab;
		TypeLink link;
		for (int i = 0; i < pool.Count; i++)
		{
			link = pool[i];
			if (link.DataType.Type == type)
			{
				prefab = link.Prefab;
				// Moving a reused part to the end keeps the children in element-list order. The
				// part stays under the panel it was first parented to.
				prefab.transform.SetAsLastSibling();
				prefab.gameObject.SetActive(true);
				existing.Add(link);
				pool.RemoveAt(i);
				prefab.Init(this, _data, ref onClose);
				return prefab;
			}
		}

		link = links[
		  links.IndexOf(t => t.DataType.Type == type)
		];

		prefab = Instantiate(link.Prefab.gameObject).GetComponent<UIDialogPart>();
		// Button data goes under the button panel and everything else under the element panel.
		prefab.transform.SetParent(_data is UIDialogButton.Data ? buttonPanel : elementPanel, false);
		// The new part's link records the data type itself, so later dialogs can reuse it from the
		// pool.
		existing.Add(new TypeLink(type, prefab));

		prefab.Init(this, _data, ref onClose);
		return prefab;
	}

	public void Init(string _title, IList<Data> _elements)
	{
		PushEverything();
		titleText.text = _title;
		foreach (Data element in _elements)
		{
			Pull(element);
		}
		this.Open();
	}

	public UnityAction ExecuteAndClose(System.Action _event)
	{
		return delegate
		{
			// Clears the cancel callback first, so closing through a button does not also run
			// cancel. The button's action runs after the window closes.
			onClose = null;
			this.Close();
			_event.Execute();
		};
	}

	public override void OnClose()
	{
		// Cleared after running, so the callback fires at most once per opening.
		onClose.Execute();
		onClose = null;
	}

	/// <summary>
	/// Show interface
	/// <param name="_title">Title of dialog (top)</param>
	/// <param name="_onCancel">Method, that called when player pressed cancel button</param>
	/// </summary>
	public static void Show(string _title, System.Action _onCancel, params Data[] _data)
	{
		UIDialog dialog = GUIManager.Instance.GetWindow<UIDialog>();
		// Set before Init opens the window. The overloads that take button data never set onClose.
		dialog.onClose = _onCancel;
		dialog.Init(_title, _data);
	}

	public static void Show(string _title, params Data[] _data)
	{
		Show(_title, null, _data);
	}

	public static void Show(
		string _title,
		string _dialog,
		string _topDialog,
		IList<Item> _items,
		params UIDialogButton.Data[] _buttons)
	{
		var dialog = GUIManager.Instance.GetWindow<UIDialog>();
		// Room for an optional top label, an optional item list and every button, added in that
		// order.
		var data = new List<Data>(2 + _buttons.Length);
		if (!string.IsNullOrEmpty(_topDialog))
			data.Add(new Label(_topDialog));
		// An item list appears if there is a message or at least one item. With neither, only the
		// label and buttons remain.
		if (!string.IsNullOrEmpty(_dialog) || (_items != null && _items.Count > 0))
			data.Add(new ItemList(_items, _dialog));
		foreach (UIDialogButton.Data button in _buttons)
			data.Add(button);
		dialog.Init(_title, data);
	}

	public static void Show(
		string _title,
		string _dialog,
		params UIDialogButton.Data[] _buttons)
	{
		// Forwards with no top label and no items.
		Show(_title, _dialog, null, null, _buttons);
	}

	public static void Show(
		string _title,
		string _dialog,
		IList<Item> _items,
		params UIDialogButton.Data[] _buttons)
	{
		Show(_title, _dialog, null, _items, _buttons);
	}

	public static void ShowQueued(string _title, params Data[] _data)
	{
		// Runs the Show call later through the GUI manager's queue instead of right away.
		GUIManager.Instance.CallInQueue(() =>
		{
			Show(_title, null, _data);
		});
	}

	public static void ShowQueued(
		   string _title,
		   string _dialog,
		   params UIDialogButton.Data[] _buttons)
	{
		GUIManager.Instance.CallInQueue(() =>
		{
			Show(_title, _dialog, _buttons);
		});
	}

	public static void ShowQueued(
		   string _title,
		   string _dialog,
		   IList<Item> _items,
		   params UIDialogButton.Data[] _buttons)
	{
		GUIManager.Instance.CallInQueue(() =>
		{
			Show(_title, _dialog, _items, _buttons);
		});
	}

	public static void ShowQueued(
		   string _title,
		   string _dialog,
		   string _topDialog,
		   IList<Item> _items,
		   params UIDialogButton.Data[] _buttons)
	{
		GUIManager.Instance.CallInQueue(() =>
		{
			Show(_title, _dialog, _topDialog, _items, _buttons);
		});
	}

	[Obsolete]

	public static void Show(string _title, string _dialog, params ButtonInfo[] _buttons)
	{
		UIDialogButton.Data[] buttonsData = new UIDialogButton.Data[_buttons.Length];
		// Maps each legacy button to the typed data for its ButtonType at the same index. Confirm
		// drops the text.
		for (int i = buttonsData.Length - 1; i >= 0; i--)
		{
			ButtonInfo info = _buttons[i];
			switch (info.Type)
			{
				case ButtonType.Default:
					buttonsData[i] = new ButtonDefault(info.Text, info.OnPressed, info.CallOnClose, info.Item);
					break;
				case ButtonType.Blue:
					buttonsData[i] = new ButtonBlue(info.Text, info.OnPressed, info.CallOnClose, info.Item);
					break;
				case ButtonType.Red:
					buttonsData[i] = new ButtonRed(info.Text, info.OnPressed, info.CallOnClose, info.Item);
					break;
				case ButtonType.Confirm:
					buttonsData[i] = new ButtonConfirm(info.OnPressed, info.CallOnClose, info.Item);
					break;
			}
		}

		Show(_title, _dialog, buttonsData);
	}

	public static void ShowQueued(string _title, string _dialog, params ButtonInfo[] _buttons)
	{
		GUIManager.Instance.CallInQueue(() =>
		{
			Show(_title, _dialog, _buttons);
		});
	}

	[Obsolete("Use ButtonDefault, ButtonBlue, ButtonRed, ButtonConfirm instead")]
	public class ButtonInfo
	{
		public string Text;
		public System.Action OnPressed;
		public bool CallOnClose;
		public Item Item;
		public ButtonType Type;

		public ButtonInfo(
			string _text,
			System.Action _onPressed = null,
			ButtonType _type = ButtonType.Default,
			bool _callOnClose = false,
			Item _itemDisplay = null)
		{
			Text = _text;
			OnPressed = _onPressed;
			CallOnClose = _callOnClose;
			Item = _itemDisplay;
			Type = _type;
		}
	}

	public enum ButtonType
	{
		Default, Blue, Red, Confirm
	}

	[Serializable]
	public class TypeLink
	{
		[TypeSerialisedFilter(typeof(Data))]
		public TypeSerialized DataType;
		public UIDialogPart Prefab;

		public TypeLink(System.Type _type, UIDialogPart _prefab)
		{
			// Relies on a conversion from System.Type to TypeSerialized.
			DataType = _type;
			Prefab = _prefab;
		}
	}

	public class Label : Data
	{
		public string Text;

		public Label(string _text)
		{
			Text = _text;
		}
	}

	public class ItemList : Data
	{
		public string Message;
		public IList<Item> Items;

		public ItemList(IList<Item> _items, string _message = null)
		{
			Items = _items;
			Message = _message;
		}
	}

	public class TextInput : Data
	{
		public string backgroundText;
		public System.Action<string> onChange;

		public TextInput(string _backgroundText, System.Action<string> _onChange)
		{
			backgroundText = _backgroundText;
			onChange = _onChange;
		}
	}

	public class Progressbar : Data
	{
		public Sprite Icon;
		public int Current;
		public int Max;

		public Progressbar(int _current, int _max, Sprite _icon = null)
		{
			Current = _current;
			Max = _max;
			Icon = _icon;
		}
	}

	public class StorageProgressbar : Progressbar
	{
		public int Addition;

		public StorageProgressbar(int _current, int _max, int _addition, Sprite _icon = null) : base(_current, _max, _icon)
		{
			Addition = _addition;
		}
	}

	public class TimerProgressbar : Progressbar
	{
		public System.Action OnTimerReached;
		public long TargetTime;

		public TimerProgressbar(long _targetTime, int _length, System.Action _onTimerReached, Sprite _icon = null)
			: base((int)(Clocks.time - _targetTime + _length), _length, _icon)
		{
			TargetTime = _targetTime;
			OnTimerReached = _onTimerReached;
		}
	}

	public class VideoButton : Data
	{
		public Item RecievedItem;
		public System.Action OnWatched;
		public string ActionID;

		public VideoButton(Item _recievedItem, string _actionID, System.Action _onWatched = null)
		{
			RecievedItem = _recievedItem;
			OnWatched = _onWatched;
			ActionID = _actionID;
		}
	}
}

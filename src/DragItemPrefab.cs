/*
 * Makes an item icon draggable across the UI and reports drag start and end for its entry to
 * UIEventManager. It can also show a recipe's product or one of its components, with live stock
 * counts and a countdown fill. Awake caches the drag target, its home parent and its rotation, and
 * ResetPosition returns the icon home on enable, at drag end and on every entry Init. The recipe
 * Init may install a per-drag callback that refreshes the count text. A timer started by
 * StartTimer runs as a coroutine that OnEnable restarts and OnDisable stops, while timerNext is
 * kept so the countdown resumes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Перетаскиваемый итем. В т.ч. на приемку
/// </summary>
public class DragItemPrefab : ItemPrefab, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	/// <summary>
	/// Фоновое изображение иконки
	/// </summary>
	[Tooltip("Фоновое изображение иконки")]
	[FormerlySerializedAs("bg"), SerializeField] protected Image BG = null;

	/// <summary>
	/// Объект, внутри которого будет производиться перетаскивание
	/// </summary>
	[Tooltip("Объект, внутри которого будет производиться перетаскивание")]
	[FormerlySerializedAs("dragParent"), SerializeField] protected Transform DragParent = null;

	/// <summary>
	/// текст требуемого уровня
	/// </summary>
	[FormerlySerializedAs("needLevelText"), Tooltip("текст требуемого уровня")]
	[SerializeField] protected Text NeedLevelText = null;

	/// <summary>
	/// Анимация для перетаскивания
	/// </summary>
	[SerializeField, FormerlySerializedAs("sowItemAnim"), Tooltip("Анимация для перетаскивания")]
	protected Animator DragAnim = null;

	/// <summary>
	/// Анимация для открытия окна
	/// </summary>
	[SerializeField, Tooltip("Анимация для открытия окна")]
	protected Animator ItemAnim = null;

	[SerializeField] protected GameObject ProgressPanel = null;

	/// <summary>
	/// Опциональный индикатор прогресса
	/// </summary>
	[SerializeField, Tooltip("Опциональный индикатор прогресса")]
	protected Image Progress = null;

	/// <summary>
	/// Owner category; Farm switches GetItemCount to the farm rules, and every entry Init resets it
	/// to None.
	/// </summary>
	protected EntityCategory OwnerCategory;

	protected Canvas myCanvas;
	protected Transform DefeaultParent;
	protected Quaternion DefaultRotation;

	/// <summary>
	/// Set only by the recipe Init when count text is shown; OnDrag runs it on each drag event to
	/// refresh the count.
	/// </summary>
	private Action ActionOnDrag;
	/// <summary>
	/// Clock value at which the timer ends; -1, or any value up to 0, means no timer, and
	/// StartTimerRoutine then starts nothing.
	/// </summary>
	private long timerNext = -1;
	private int timerDuration;
	private Action onTimerEnd;
    private Coroutine timerRoutine;
    public bool Draggable = true;

    /// <summary>
    /// Рецепт, связанный с этим предметом.
    /// </summary>
    public ItemCraftData Recipe { get; protected set; }
	/// <summary>
	/// Item whose icon and stock count are shown: the recipe product or one of its components.
	/// </summary>
	public Item RecipeItemShown { get; protected set; }

	/// <summary>
	/// Итем в процессе перетаскивания
	/// </summary>
	public bool IsDragging { get; protected set; }
	
	/// <summary>
	/// Скрыть/ показать фоновое изображение
	/// </summary>
	public void ShowBG(bool _isVisible)
	{
		if (BG != null)
			BG.enabled = _isVisible;
	}

	protected override void SetActive(bool _isActive)
	{
		base.SetActive(_isActive);

		// Background tint follows activity: plain white when active, partly transparent white
		// otherwise.
		if (BG != null)
			BG.color = _isActive ? Color.white : new Color(1f, 1f, 1f, 0.705882370471954f);
	}

	#region Initialization

	protected override void Awake()
	{
		base.Awake();

		myCanvas = UIMainInterface.MainInterface.myCanvas;
		// Without an assigned ClickTarget the icon image itself is moved; its parent at this point
		// becomes the home that ResetPosition returns to, and also the drag parent when none is
		// set.
		if (ClickTarget == null)
			ClickTarget = Image.transform;
		DefeaultParent = ClickTarget.parent;
		if (DragParent == null)
			DragParent = DefeaultParent;

		// Saved so OnDisable can undo any rotation applied while enabled.
		DefaultRotation = ClickTarget.localRotation;

		// The timer methods toggle ProgressPanel, so it falls back to the fill image's own object
		// when only Progress is set.
		if (Progress != null && ProgressPanel == null)
			ProgressPanel = Progress.gameObject;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Coroutines stop when the object is deactivated, so the icon is put back home and a
		// pending timer is restarted from the kept timerNext.
		ResetPosition();
		StartTimerRoutine();
	}

    protected override void OnDisable()
    {
		base.OnDisable();
		ClickTarget.localRotation = DefaultRotation;
		StopTimerRoutine();
    }

    /// <summary>
    /// Синхронизация анимации при старте
    /// </summary>
    private IEnumerator AnimDelay()
	{
		if (DragAnim != null)
			DragAnim.speed = 0.0f;
		if (ItemAnim != null)
			ItemAnim.speed = 0.0f;

		yield return null;
		float delay = 0.12f * index - (0.02f * index * index) / 2f;
		yield return new WaitForSeconds(delay);

		if (DragAnim != null)
			DragAnim.speed = 1.0f;
		if (ItemAnim != null)
			ItemAnim.speed = 1.0f;
	}

	/// <summary>
	/// Сброс позиции
	/// </summary>
	protected void ResetPosition()
	{
		// Returns the icon under its home parent at sibling index 1, centred, and clears the
		// dragging flag; every entry Init calls it as well.
		ClickTarget.SetParent(DefeaultParent);
		ClickTarget.SetSiblingIndex(1);
		ClickTarget.localPosition = Vector3.zero;

		IsDragging = false;
		ShowBG(true);

		if (DragAnim != null)
			DragAnim.CrossFade("Stop", 0.0f);
		if (ItemAnim != null)
			ItemAnim.CrossFade("Stop", 0.0f);
	}

	#endregion

	#region Drag Events

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable)
			return;

		HideHint();
		PlayReverse(false);

		IsDragging = true;

		// worldPositionStays keeps the icon where it is on screen while it moves to the drag
		// parent, and last sibling draws it over the others.
		ClickTarget.SetParent(DragParent, true);
		ClickTarget.SetAsLastSibling();

		UIEventManager.RecipeDragStart(EntryID);

		if (DragAnim != null)
			DragAnim.CrossFade("Play", 0.0f);
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable)
			return;

		Vector2 pos;
		// The mouse position is mapped into the main canvas's local space and back to world space,
		// so the icon follows the pointer under the canvas camera.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform,
			Input.mousePosition, myCanvas.worldCamera, out pos);
		ClickTarget.position = myCanvas.transform.TransformPoint(pos);

		ActionOnDrag.Execute();

	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable)
			return;

		ResetPosition();
		PlayReverse(true);

		// A release less than 64 units from the press point counts as cancelled, as does a missing
		// event; e.g. press at (100,100) and release at (130,140) gives distance 50, so cancelled.
		bool isCanceled = eventData == null ||
						  (eventData.position - eventData.pressPosition).magnitude < 64f;
		UIEventManager.RecipeDragEnd(EntryID, isCanceled);
	}

	#endregion

	#region Init methods

	public override void Init()
	{
		base.Init();
		StopTimer();
	}

	public override void Deinit()
	{
		base.Deinit();
		StopTimer();
	}

	public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
	{
		// Recipe state from a previous binding is cleared first, so this plain overload leaves no
		// drag callback or recipe behind.
		ActionOnDrag = null;

		Recipe = null;
		RecipeItemShown = null;

		if (NeedLevelText != null)
		{
			NeedLevelText.gameObject.SetActive(false);
			NeedLevelText.text = string.Empty;
		}

		ResetPosition();
		OwnerCategory = EntityCategory.None;
		base.Init(_entry, _color, _text, _isActive);
	}

	/// <summary>
	/// Инициализация с привязкой к сущности
	/// </summary>
	/// <param name="_basket">Иконка недообработанной позиции (корзина)</param>
	/// <param name="_ownerCategory">Категория владельца предмета</param>
	public void Init(Sprite _basket, EntityCategory _ownerCategory, bool _isActive)
	{
		// The cast picks the entry overload with no entry; the owner category must be set after
		// it, since that Init resets it to None.
		Init((DatabaseEntry)null, Color.white, null, _isActive);
		OwnerCategory = _ownerCategory;

		SetImage(_basket);
	}

	/// <summary>
	/// Инициализация с привязкой к рецепту
	/// </summary>
	/// <param name="_recipe">рецепт</param>
	/// <param name="_ownerCategory">Категория владельца рецепта</param>
	/// <param name="_showItemCount">Показывать количество вместо символа воспроизведения?</param>
	public void Init(ItemCraftData _recipe, EntityCategory _ownerCategory, bool _showItemCount = false, int _componentIndex = -1,
		bool? _isActive = null)
	{
		if (_recipe == null)
		{
			base.Init((Item)null, false, true);
			return;
		}
		// Unlocked when the player's level reaches the recipe level or the caller forces it; e.g.
		// level 5 against recipe level 7 with _isActive null is inactive, so there is no count
		// text and NeedLevelText shows 7.
		bool active = Player.Current.level >= _recipe.Level || (_isActive ?? false);
		// "?" only marks that counts are wanted; the callback executed below replaces it with the
		// real count at once.
		string text = _showItemCount && active ? "?" : null;

		Init(_recipe.Item.Data, Color.white, text, active);
		OwnerCategory = _ownerCategory;
		Recipe = _recipe;
		// The product is shown unless a component index is given and the recipe has components.
		RecipeItemShown = _componentIndex < 0 || Recipe.Components.Count == 0 ?
			Recipe.Item : Recipe.Components.Get(_componentIndex, null);
		SetImage(RecipeItemShown.Data.icon);

		if (NeedLevelText != null)
		{
			NeedLevelText.gameObject.SetActive(!active);
			if (!active)
				NeedLevelText.text = _recipe.Level.ToString();
		}

		if (text != null)
		{
			// Recomputed on every drag event, since stock can change while the window is open.
			ActionOnDrag = () =>
			{
				string itemText;
				Color itemColor;
				GetItemCount(out itemText, out itemColor);

				CountText.text = itemText;
				CountText.color = itemColor;
			};
			ActionOnDrag.Execute();
		}
	}

	private void GetItemCount(out string _text, out Color _color)
	{
		_color = Color.white;
		int playerCount = Player.Current.Items.ItemCount(RecipeItemShown.id);

		if (OwnerCategory == EntityCategory.Farm)
		{
			// With a farm owner, the subscription booster shows the stock in warning colour;
			// without it, an empty stock whose farm supply is all spent shows "1" in warning
			// colour.
			bool entitiesAreCalm = VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion);
			if ((playerCount == 0 && EntityFarm.IsAllSpent(RecipeItemShown.id)) || entitiesAreCalm)
			{
				_color = GUIItem.WarningColor;
				_text = entitiesAreCalm ? playerCount.ToString() : "1";
				return;
			}
		}

		// A required amount applies only when a component is shown; for the product itself, which
		// has the same data as Entry, it is -1 and the stock is shown in white. E.g. need 3 and
		// have 2 gives "2" in BadColor.
		int recipeCount = RecipeItemShown.Data != Entry ? RecipeItemShown.Count.count : -1;
		if (recipeCount >= 0)
		{
			_text = playerCount.ToString();
			_color = playerCount >= recipeCount ? Color.white : GUIItem.BadColor;
		}
		else
			_text = playerCount.ToString();
	}

	/// <summary>
	/// Показать текст. Например, требуемый уровень для открытия рецепта.
	/// </summary>
	public void SetInactiveText(string _text)
	{
		if (NeedLevelText != null)
		{
			NeedLevelText.gameObject.SetActive(true);
			NeedLevelText.text = _text;
		}
	}
	#endregion

	#region Timer

	/// <summary>
	/// Запуск индикатора.
	/// </summary>
	public void StartTimer(long _nextTimer, int _duration, Action _onEnd)
	{
		// Without a fill image the timer is ignored entirely; any running timer is stopped before
		// the new values are stored.
		if (Progress == null)
			return;
		
		StopTimer();

		timerNext = _nextTimer;
		timerDuration = _duration;
		onTimerEnd = _onEnd;

		ProgressPanel.SetActive(true);
		StartTimerRoutine();
	}

	/// <summary>
	/// Остановка индикатора.
	/// </summary>
	private void StopTimer()
	{
		// Also called from Init() and Deinit(), so a reinitialised icon keeps no old countdown or
		// callback.
		if (Progress == null)
			return;

		timerNext = -1;
		timerDuration = 0;
		onTimerEnd = null;

		ProgressPanel.SetActive(false);
		StopTimerRoutine();
	}

	/// <summary>
	/// Устанавливает процент прогресса для индикатора выполнения.
	/// </summary>
	public void SetProgress(float _progress)
	{
		if (Progress == null)
			return;

		// Drives the fill directly, apart from the timer; zero or less hides the panel, and larger
		// values are clamped to 1.
		if (_progress <= 0f)
			ProgressPanel.gameObject.SetActive(false);
		else
		{
			ProgressPanel.gameObject.SetActive(true);
			Progress.fillAmount = Mathf.Clamp01(_progress);
		}
	}

	private void StartTimerRoutine()
	{
		// No routine starts for an unset timer; one already in the past ends on the routine's
		// first check.
		if (timerNext <= 0)
			return;
		
		StopTimerRoutine();
		timerRoutine = StartCoroutine(TimerRoutine());
	}

	private void StopTimerRoutine()
	{
		if (timerRoutine == null)
			return;

		StopCoroutine(timerRoutine);
		timerRoutine = null;
	}

	private IEnumerator TimerRoutine()
	{
		WaitForSeconds waiter = new WaitForSeconds(1f);
		float floatDuration = timerDuration;

		while(true)
		{
			// The fill runs from 0.07 to 1 as time passes; e.g. duration 100 with 25 left gives 1
			// - 0.25 = 0.75, so 0.07 + 0.93 × 0.75 = 0.7675.
			Progress.fillAmount = 0.07f + 0.93f * Mathf.Clamp01(1f - (timerNext - Clocks.time) / floatDuration);

			// The end is checked once a second after each wait, so the callback can fire up to a
			// second after timerNext.
			yield return waiter;

			if (Clocks.time >= timerNext)
			{
				// The callback is copied before StopTimer clears it, then invoked after the timer
				// state is reset.
				Action onEnd = onTimerEnd;
				StopTimer();
				onEnd.Execute();
				break;
			}
		}
	}

	#endregion

    /// <summary>
    /// Показать всплывающую подсказку.
    /// </summary>
    public override void ShowHint()
    {
        if (Recipe != null)
        {
            // A recipe with a positive item count opens the recipe hint, otherwise the hint for
            // the item alone; without a recipe the base hint is used.
            if (Recipe.Item.Count > 0)
                GUIManager.Instance.GetWindow<UIItemHint>().Init(Recipe, transform, false);
            else
                GUIManager.Instance.GetWindow<UIItemHint>().Init(Recipe.Item, transform);
        }
        else
            base.ShowHint();
    }

    /// <summary>
    /// Скрыть всплывающую подсказку.
    /// </summary>
    public override void HideHint()
    {
        // Also runs at drag start, so the hint closes while dragging.
        if (Recipe != null)
            GUIManager.Instance.CloseWindow<UIItemHint>();
        else
            base.HideHint();
    }
}

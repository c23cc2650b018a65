/*
 * Gives a UI Image a press-and-hover feel by tweening its scale and tint. Pointer down and up both
 * go through OnPress, which picks a target scale relative to the rest scale mScale and a target
 * color, and plays a tap sound on press. On release it queues a callback that restores the image's
 * sprite mode and white color once the color tween finishes. The rest scale comes from OnValidate
 * or UpdateScale, and Pump and OnHover reuse the same hover and pressed factors.
 */
using UnityEngine;
using System;
using Mimenia.SDK.GUI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mimenia;
using Mimenia.SDK;

public class EnhancedButton : MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler
{
	TweenScale scaleTweener;
	TweenColor colorTweener;
	Image image;
	Image[] images;

	[SerializeField] Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	[SerializeField] Vector3 pressed = new Vector3(0.9f, 0.9f, 0.9f);
	[SerializeField] float duration = 0.1f;
	[SerializeField] Color hoverColor = new Color(0f, 0f, 0f, 1f);
	[SerializeField] Color pressedColor = new Color(0.37f, 0.37f, 0.37f, 1f);
	[SerializeField] string audioClip = "tap";

	[HideInInspector]
	[SerializeField] Vector3 mScale = Vector3.one;

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		OnPress(true, eventData);
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		OnPress(false, eventData);
	}

	void OnValidate()
	{
		mScale = transform.localScale;
	}

	void Awake()
	{
		image = GetComponent<Image>();
		// Without an Image no tweeners are cached. Pump then does nothing, and OnPress only tweens
		// the scale.
		if (!image) return;
		scaleTweener = GetComponent<TweenScale>();
		if (!scaleTweener) scaleTweener = gameObject.AddComponent<TweenScale>();
		scaleTweener.duration = duration;
		colorTweener = GetComponent<TweenColor>();
		if (!colorTweener) colorTweener = gameObject.AddComponent<TweenColor>();
		colorTweener.duration = duration;
		images = new Image[] { GetComponent<Image>() };
	}

	/// <summary>
	/// Treats the current scale as the hovered size and applies it to a rest scale of one. With
	/// localScale 1.2, hover becomes 1.2 and pressed becomes 1.1.
	/// </summary>
	public void UpdateScale()
	{
		mScale = Vector3.one;
		hover = transform.localScale;
		pressed = transform.localScale - new Vector3(0.1f, 0.1f, 0.1f);
	}

	void OnDisable()
	{
		// Snaps the tweened scale back to rest, so a button disabled mid-press does not stay
		// shrunk or enlarged.
		if (scaleTweener)
		{
			scaleTweener.value = mScale;
			scaleTweener.enabled = false;
		}
	}

	void OnPress(bool isPressed, PointerEventData eventData)
	{
		// The pointer counts as over the button only if this GameObject is in the event's hovered
		// list.
		var isOver = eventData.hovered.Find((g) => g.Equals(gameObject)) != null;
		// A press targets mScale times pressed, e.g. (0.9,0.9,0.9) at rest scale one. A release
		// goes back to mScale if the pointer has left, or to mScale times hover if it is still
		// over.
		TweenScale.Begin
			 (gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) :
				 !isOver ? mScale : Vector3.Scale(mScale, hover)).method = UITweener.Method.EaseInOut;

		// A white image is switched to additive mode and set to black before the color tween
		// starts.
		if (image && image.color == Color.white)
		{
			GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Additive);
			image.color = Color.black;
		}

		if (isPressed)
		{
			if (!string.IsNullOrEmpty(audioClip))
			{
				AudioController.Play(audioClip);
			}
		}
		if (image)
		{
			TweenColor.Begin
				(gameObject, duration, isPressed ? pressedColor : !isOver ? Color.black : hoverColor);
		}

		if (!colorTweener) return;
		// Cleared on every press and release so callbacks from earlier releases do not pile up.
		colorTweener.onFinished.Clear();

		if (!isPressed)
			colorTweener.onFinished.Add(new EventDelegate(() =>
			{
				// Restores normal mode while the component is enabled and grayscale otherwise,
				// then resets the color to white.
				if (enabled)
				{
					GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Normal);
				}
				else
				{
					GUIManager.ToggleSpriteMode(images, GUIManager.SpriteMode.Grayscale);
				}
				image.color = Color.white;
			}));
	}

	public void Pump()
	{
		if (image)
		{
			// Jumps to the pressed size, then grows to the hover size over half a second.
			transform.localScale = Vector3.Scale(mScale, pressed);
			TweenScale.Begin(gameObject, .5f, Vector3.Scale(mScale, hover));
		}
	}

	public void OnHover(bool isOver, PointerEventData eventData)
	{
		// Hover changes are ignored while a press is in progress, so they do not cut short the
		// press tween.
		if (eventData.pointerPress != null) return;
		TweenScale.Begin
			(gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale).method =
				UITweener.Method.EaseInOut;
	}
}

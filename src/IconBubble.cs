/*
 * A bubble button whose icon lives on a world SpriteRenderer, a UI Image, or both; Set fills
 * whichever is assigned and stores the tap callback, and Confirm calls OnTap directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconBubble : BubbleButton {
	[SerializeField] private SpriteRenderer icon;
	[SerializeField] private Image iconGui;
	public void Set(Sprite _icon, System.Action _onConfirm) {
        if (icon != null) { icon.sprite = _icon; }
        if (iconGui != null) { iconGui.sprite = _icon; }
        onClick = _onConfirm;
	}

	public Sprite GetSprite() {
		if (icon != null) { return icon.sprite; }
		if (iconGui != null) { return iconGui.sprite; }
		return null;
	}

	public void Confirm() {
		OnTap();
	}

	public override void SetRotation(float _angleDegrees) {
	    var rt = transform;
        // Needs icon or iconGui assigned; the bubble turns by minus the angle and the icon by plus
        // it, so the icon's rotation cancels out, unless both are the same transform.
        var spriteTransform = (icon != null) ? icon.transform : iconGui.transform;
        if (rt != spriteTransform) {
            rt.localRotation = Quaternion.Euler(0, 0, -_angleDegrees);
            spriteTransform.localRotation = Quaternion.Euler(0, 0, _angleDegrees);
        }
    }
	[SerializeField] private TweenScale pressScaler;
    protected virtual void OnMouseDown()
    {
        if (pressScaler != null)
            pressScaler.PlayForward();
    }

    protected virtual void OnMouseUp()
    {
        if (pressScaler != null)
            pressScaler.PlayReverse();
    }
}

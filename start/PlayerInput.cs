using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary> The player's touches: taps on scene objects, presses of buttons, drags </summary>
    public static class PlayerInput
    {
        /// <summary> A tap on the active scene object of that name </summary>
        public static void Tap(string _name)
        {
            var target = Find(_name) ?? throw new ArgumentException("no object " + _name);
            bool handled = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (component is IClickable clickable)
                {
                    clickable.OnTap();
                    handled = true;
                }
                else if (component is IPointerClickHandler handler)
                {
                    handler.OnPointerClick(new PointerEventData(null) {pointerPress = target});
                    handled = true;
                }
            }
            // Unity's own path for a tap on an object with no handler
            if (!handled)
                target.SendMessage("OnTap");
        }

        /// <summary> A press of the button that the path or its label names </summary>
        public static void Click(string _path)
        {
            var button = ScreenText.Buttons().FirstOrDefault(_b => ("/" + ScreenText.PathOf(_b.transform)).EndsWith("/" + _path, StringComparison.OrdinalIgnoreCase))
                         ?? ScreenText.Buttons().FirstOrDefault(_b => string.Equals(ScreenText.LabelOf(_b), _path, StringComparison.OrdinalIgnoreCase))
                         ?? throw new ArgumentException("no button " + _path);
            // The finger goes down and up on the button, then the button takes the click, as in Unity
            var data = new PointerEventData(null) {pointerPress = button.gameObject, hovered = {button.gameObject}};
            foreach (var handler in button.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(data);
            foreach (var handler in button.GetComponents<IPointerUpHandler>())
                handler.OnPointerUp(data);
            button.onClick.Invoke();
        }

        /// <summary> "ITEM NAME": a drag of the UI item onto the scene object </summary>
        public static void Drag(string _arg)
        {
            string[] names = _arg.Split(' ', 2);
            var item = Find(names[0]) ?? throw new ArgumentException("no item " + names[0]);
            var target = Find(names[1]) ?? throw new ArgumentException("no object " + names[1]);
            // The pointer moves from the item to the object, far enough not to count as a tap.
            var data = new PointerEventData(null) {pointerDrag = item, pressPosition = new Vector2(0f, 0f), position = new Vector2(200f, 0f)};
            data.pointerCurrentRaycast = new RaycastResult {gameObject = target};
            UnityEngine.Input.mousePosition = GameCamera.instance.camera.WorldToScreenPoint(target.transform.position);
            foreach (var handler in item.GetComponents<IBeginDragHandler>())
                handler.OnBeginDrag(data);
            foreach (var handler in item.GetComponents<IDragHandler>())
                handler.OnDrag(data);
            foreach (var handler in item.GetComponents<IEndDragHandler>())
                handler.OnEndDrag(data);
        }

        private static GameObject Find(string _name)
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(_t => _t.gameObject.activeInHierarchy && string.Equals(_t.name, _name, StringComparison.OrdinalIgnoreCase))
                .Select(_t => _t.gameObject).FirstOrDefault();
        }
    }
}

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
            // A UI object that takes presses: the finger goes down and up on it
            if (!handled && (target.GetComponents<IPointerDownHandler>().Any() || target.GetComponents<IPointerUpHandler>().Any()))
                Press(target);
            // Unity's own path for a tap on an object with no handler
            else if (!handled)
                target.SendMessage("OnTap");
        }

        /// <summary> A press of the button that the path or its label names </summary>
        public static void Click(string _path)
        {
            var button = ScreenText.Buttons().FirstOrDefault(_b => ("/" + ScreenText.PathOf(_b.transform)).EndsWith("/" + _path, StringComparison.OrdinalIgnoreCase))
                         ?? ScreenText.Buttons().FirstOrDefault(_b => string.Equals(ScreenText.LabelOf(_b), _path, StringComparison.OrdinalIgnoreCase))
                         ?? throw new ArgumentException("no button " + _path);
            // The finger goes down and up on the button, then the button takes the click, as in Unity
            Press(button.gameObject);
            button.onClick.Invoke();
        }

        /// <summary> The finger goes down on the object and up again over it </summary>
        private static void Press(GameObject _target)
        {
            var data = new PointerEventData(null) {pointerPress = _target, pointerEnter = _target, hovered = {_target}};
            foreach (var handler in _target.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(data);
            foreach (var handler in _target.GetComponents<IPointerUpHandler>())
                handler.OnPointerUp(data);
        }

        /// <summary>
        /// "ITEM NAME, NAME…": a drag of the UI item over the scene objects in turn, ending on the last.
        /// It stays a frame on each, so a name repeated holds the drag there longer.
        /// </summary>
        public static void Drag(string _arg)
        {
            string[] words = _arg.Split(' ', 2);
            var item = Find(words[0]) ?? throw new ArgumentException("no item " + words[0]);
            var targets = words[1].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(_name => Find(_name) ?? throw new ArgumentException("no object " + _name)).ToList();
            // The pointer moves from the item to the objects, far enough not to count as a tap.
            var data = new PointerEventData(null) {pointerDrag = item, pressPosition = new Vector2(0f, 0f), position = new Vector2(200f, 0f)};
            foreach (var handler in item.GetComponents<IBeginDragHandler>())
                handler.OnBeginDrag(data);
            for (int i = 0; i < targets.Count; i++)
            {
                if (i > 0)
                    EngineHost.Step();
                data.pointerCurrentRaycast = new RaycastResult {gameObject = targets[i]};
                UnityEngine.Input.mousePosition = GameCamera.instance.camera.WorldToScreenPoint(targets[i].transform.position);
                foreach (var handler in item.GetComponents<IDragHandler>())
                    handler.OnDrag(data);
            }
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

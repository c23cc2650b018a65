using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary> The screen as text: the player's level and items, and the open windows </summary>
    public static class ScreenText
    {
        public static string Show()
        {
            var text = new StringBuilder();
            var player = Player.Current;
            text.AppendLine("level " + player.level);
            text.Append("items");
            foreach (var data in ItemDatabase.instance.entries)
            {
                int count = player.Items.ItemCount(data.id);
                if (count != 0)
                    text.Append(" " + data.name + "=" + count);
            }
            text.AppendLine();
            foreach (var panel in Panels())
            {
                text.AppendLine("[" + panel.name + "]");
                foreach (var label in panel.GetComponentsInChildren<Text>())
                {
                    if (!string.IsNullOrEmpty(label.text))
                        text.AppendLine("  " + label.text);
                }
                foreach (var button in panel.GetComponentsInChildren<Button>())
                    text.AppendLine("  <" + LabelOf(button) + "> " + PathOf(button.transform) + (button.transform.localScale != Vector3.one ? " scale " + button.transform.localScale : string.Empty));
            }
            // The map: each object with its animation
            foreach (var view in Object.FindObjectsOfType<Mimenia.SDK.Entities.EntityView>())
            {
                var animator = view.GetComponentInChildren<Animator>();
                if (view.gameObject.activeInHierarchy)
                    text.AppendLine("map " + view.name + (animator != null ? ": " + animator : string.Empty));
            }
            return text.ToString();
        }

        /// <summary> What is on screen: the HUD and the open windows </summary>
        private static IEnumerable<Component> Panels()
        {
            return new Component[] {Scene.Hud}.Concat(Scene.Gui.Windows.Where(_w => _w.IsOpened));
        }

        /// <summary> The buttons that can be pressed: those on screen </summary>
        public static IEnumerable<Button> Buttons()
        {
            return Panels().SelectMany(_p => _p.GetComponentsInChildren<Button>()).Reverse();
        }

        public static string PathOf(Transform _t)
        {
            return _t.parent == null ? _t.name : PathOf(_t.parent) + "/" + _t.name;
        }

        /// <summary> The button's text, or the text beside it in its part </summary>
        public static string LabelOf(Button _button)
        {
            var label = _button.GetComponentInChildren<Text>() ?? (_button.name == "Button" ? _button.transform.parent?.GetComponentInChildren<Text>() : null);
            return label != null && !string.IsNullOrEmpty(label.text) ? label.text : _button.name;
        }
    }
}

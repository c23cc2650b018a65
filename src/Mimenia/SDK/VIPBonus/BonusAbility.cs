/*
 * A VIP bonus that only supplies display data: an icon, a localized title and an info text, all
 * set in the inspector. Its extra description is always empty. The Odin attributes show the icon
 * preview on the left, with the title and text stacked beside it. FormerlySerializedAs keeps
 * values saved under the earlier field names.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mimenia.SDK.VIPBonus
{
    public class BonusAbility : VIP.Bonus
    {
        [Sirenix.OdinInspector.PreviewField(ObjectFieldAlignment.Left, Height = 32f)]
        [Sirenix.OdinInspector.HideLabel]
        [Sirenix.OdinInspector.HorizontalGroup("H", 32f)]
        [UnityEngine.SerializeField, FormerlySerializedAs("Icon")]
        private Sprite icon = null;
        [Sirenix.OdinInspector.VerticalGroup("H/V")]
        [UnityEngine.SerializeField, FormerlySerializedAs("Name")]
        private StringLocale title = null;
        [Sirenix.OdinInspector.VerticalGroup("H/V")]
        [UnityEngine.SerializeField, FormerlySerializedAs("InfoText")]
        private StringLocale infoText = null;

        public override string ExtraDescription { get => string.Empty; }
        public override Sprite Icon { get => icon; }
        /// <summary>
        /// The StringLocale fields are returned where a string is expected, so they rely on their
        /// conversion to string.
        /// </summary>
        public override string Title { get => title; }
        public override string Description { get => infoText; }
    }
}

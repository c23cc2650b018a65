using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary> A text of the game kept by its localisation key; it reads as the text in the current language </summary>
    [Serializable]
    public class StringLocale
    {
        [SerializeField]
        private string key;

        public StringLocale(string _key)
        {
            key = _key;
        }

        public static implicit operator string(StringLocale _text)
        {
            return _text == null ? null : Language.Get(_text.key);
        }
    }
}

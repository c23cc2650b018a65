using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// The fonts that the texts of a language use in place of the usual ones, with their size and line
/// spacing factors; filled from "fonts" of Content/languages.json, where fonts go by name.
/// </summary>
public class LanguageFontSwapperSettings : ScriptableObject
{
    [SerializeField]
    private SwapInfo[] infos = new SwapInfo[0];

    private static LanguageFontSwapperSettings instance;

    private static LanguageFontSwapperSettings Instance => instance != null ? instance : (instance = Load());

    /// <summary> The swaps of the language, or null when its texts keep their fonts </summary>
    public static SwapInfo GetInfo(LanguageCode _code)
    {
        return Array.Find(Instance.infos, _info => _info.Code == _code);
    }

    private static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

    /// <summary> The game's font of the name, one asset for each name </summary>
    public static Font GetFont(string _name)
    {
        Font found;
        if (!fonts.TryGetValue(_name, out found))
            fonts[_name] = found = new Font { name = _name };
        return found;
    }

    private static LanguageFontSwapperSettings Load()
    {
        var settings = CreateInstance<LanguageFontSwapperSettings>();
        var infos = new List<SwapInfo>();
        var content = (Content.Read("languages") ?? new JsonObject()).Get("fonts", new JsonObject());
        foreach (var pair in content)
        {
            var swaps = new List<SwapTarget>();
            foreach (JsonObject swap in (JsonArray) pair.Value)
            {
                swaps.Add(new SwapTarget
                {
                    Source = GetFont(swap.Get("source", string.Empty)),
                    Target = GetFont(swap.Get("target", string.Empty)),
                    fontResize = swap.Get("fontResize", 1f),
                    spacingResize = swap.Get("spacingResize", 1f)
                });
            }
            infos.Add(new SwapInfo { Code = pair.Key.Cast(LanguageCode.en), Swaps = swaps.ToArray() });
        }
        settings.infos = infos.ToArray();
        return settings;
    }

    [Serializable]
    public class SwapInfo
    {
        public LanguageCode Code;
        public SwapTarget[] Swaps = new SwapTarget[0];
    }

    /// <summary> Texts in the Source font take the Target font; fontResize multiplies the size (0 or less keeps it), spacingResize the line spacing </summary>
    [Serializable]
    public class SwapTarget
    {
        public Font Source;
        public Font Target;
        public float fontResize = 1f;
        public float spacingResize = 1f;
    }
}

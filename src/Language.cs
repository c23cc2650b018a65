using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary> The languages of the game's texts </summary>
public enum LanguageCode
{
    en,
    ru
}

/// <summary>
/// The game's texts in the current language, from the localisation tables of the content (the
/// language-named objects of Content/languages.json). The chosen language is kept in the prefs.
/// </summary>
public static class Language
{
    private const string PrefsKey = "language";

    private static Dictionary<LanguageCode, LocalizationTable> tables;
    private static Dictionary<string, string> texts;
    private static LanguageCode textsLanguage;

    /// <summary> The language chosen last, English before any choice </summary>
    public static LanguageCode CurrentLanguage
    {
        get
        {
            LanguageCode code;
            return Enum.TryParse(PlayerPrefs.GetString(PrefsKey), out code) ? code : LanguageCode.en;
        }
    }

    private static Dictionary<LanguageCode, LocalizationTable> Tables
    {
        get
        {
            if (tables == null)
            {
                tables = new Dictionary<LanguageCode, LocalizationTable>();
                foreach (var pair in Content.Read("languages") ?? new JsonObject())
                {
                    LanguageCode code;
                    if (!Enum.TryParse(pair.Key, out code))
                        continue;
                    var table = ScriptableObject.CreateInstance<LocalizationTable>();
                    var values = new Dictionary<string, string>();
                    foreach (var text in (JsonObject) pair.Value)
                        values[text.Key] = text.Value as string;
                    table.Set(values);
                    tables[code] = table;
                }
            }
            return tables;
        }
    }

    /// <summary> Whether the game has the texts of the language </summary>
    public static bool HasLanguage(LanguageCode _code)
    {
        return Tables.ContainsKey(_code);
    }

    /// <summary> Makes the language the current one, keeps the choice and tells the texts on screen </summary>
    public static void SwitchLanguage(LanguageCode _code)
    {
        PlayerPrefs.SetString(PrefsKey, _code.ToString());
        PlayerPrefs.Save();
        LanguageReciever.LanguageChanged(_code);
    }

    /// <summary> The text of the key, with {0}, {1}... filled from the arguments; the key itself when it has no text </summary>
    public static string Get(string _key, params string[] _args)
    {
        LanguageCode code = CurrentLanguage;
        if (texts == null || textsLanguage != code)
        {
            LocalizationTable table;
            texts = Tables.TryGetValue(code, out table) ? table.Get() : new Dictionary<string, string>();
            textsLanguage = code;
        }
        string text;
        if (_key == null || !texts.TryGetValue(_key, out text))
            text = _key;
        return _args.Length > 0 && text != null ? string.Format(text, _args) : text;
    }
}

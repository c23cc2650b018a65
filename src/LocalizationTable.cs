/*
 * Holds one language's translations in a ScriptableObject as a serialized array of key/value rows.
 * Set builds that array from a dictionary and sorts it by ordinal key comparison. Get turns the
 * rows back into a dictionary.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class LocalizationTable : ScriptableObject
{
    [SerializeField, DisplayAsString] private LanguageCode languageCode;
    [SerializeField, LabelText("Translations"), TableList(ShowPaging = true, NumberOfItemsPerPage = 30, AlwaysExpanded = true)]
    private Translation[] tableList = new Translation[0];

    public LanguageCode LanguageCode
    {
        get { return languageCode; }
    }

    /// <summary>
    /// Walks the rows from last to first. Dictionary.Add throws on a null key, and on a key that
    /// appears in two rows, so a table edited by hand with a repeated key fails here.
    /// </summary>
    public Dictionary<string, string> Get()
    {
        Dictionary<string, string> translations = new Dictionary<string, string>(tableList.Length);
        for (int i = tableList.Length - 1; i >= 0; i--)
        {
            Translation translation = tableList[i];
            translations.Add(translation.Key, translation.Value);
        }

        return translations;
    }

    public void Set(Dictionary<string, string> _table)
    {
        // A null argument empties the table instead of keeping the old rows.
        if (_table == null)
        {
            this.tableList = new Translation[0];
            return;
        }

        List<Translation> list = new List<Translation>(_table.Count);
        foreach (var pair in _table)
        {
            list.Add(new Translation(pair.Key, pair.Value));
        }

        // Ordinal order compares raw character codes, so "Zeta" sorts before "alpha" because 'Z'
        // is 90 and 'a' is 97.
        list.Sort(Comparison);
        this.tableList = list.ToArray();
    }

    private int Comparison(Translation _l, Translation _r)
    {
        return string.Compare(_l.Key, _r.Key, System.StringComparison.Ordinal);
    }

    [System.Serializable]
    private class Translation
    {
        public string Key;
        public string Value;

        public Translation()
        {
        }

        public Translation(string _key, string _value)
        {
            Key = _key;
            Value = _value;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary> A table of the game's data: entries by id, in categories by index </summary>
public class Database : ScriptableObject
{
    public List<DatabaseEntry> entries = new List<DatabaseEntry>();

    public DatabaseEntry this[int _id] => entries.Find(_e => _e.id == _id);

    /// <summary> The name of the category of that index </summary>
    public virtual string GetCategory(byte _index) => _index.ToString();
}

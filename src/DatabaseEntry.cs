using System;
using UnityEngine;

/// <summary> Kinds of database entries </summary>
public enum EntryTypes
{
    Item,
    Entity
}

/// <summary> One entry of a database (an item or an entity kind) as the content describes it </summary>
public class DatabaseEntry : ScriptableObject
{
    public int id = -1;
    public Sprite icon;

    public virtual EntryTypes Type => EntryTypes.Item;
}

/// <summary> Marks an int field as an id of the given database </summary>
[AttributeUsage(AttributeTargets.Field)]
public class IdAttribute : PropertyAttribute
{
    public IdAttribute(Type _database)
    {
    }
}

/// <summary> An entity behaviour that isn't offered among the buildable entities </summary>
[AttributeUsage(AttributeTargets.Class)]
public class HideEntitiesAttribute : Attribute
{
}

/// <summary> An entity that can be hidden regardless of its state </summary>
public interface IEntityHidden
{
    bool IsForcedHidden { get; set; }
}

/// <summary> An object on the map that reacts to a tap </summary>
public interface IClickable
{
    void OnTap();
}

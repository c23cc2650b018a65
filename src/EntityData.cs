using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary> One kind of entity as the content describes it: its behaviour, components and view </summary>
public class EntityData : DatabaseEntry
{
    public override EntryTypes Type => EntryTypes.Entity;

    public EntityCategory Category;
    /// <summary> The player's level from which it can be built </summary>
    public int Level = 1;
    /// <summary> The entity's script (an EntityBase) </summary>
    public Type Behaviour;
    /// <summary> What can be built of it from each level </summary>
    public readonly List<EntityBuildData> Packs = new List<EntityBuildData>();

    /// <summary> Settings of the entity's components by component name </summary>
    private JsonObject components;
    /// <summary> Values of the behaviour's fields </summary>
    private JsonObject fields;
    /// <summary> The view's components with the values of their fields </summary>
    private JsonObject view;
    private readonly Dictionary<Type, object> settings = new Dictionary<Type, object>();

    public IEnumerable<string> ComponentNames => components.Keys;

    public T GetSettings<T>() where T : class
    {
        if (!settings.TryGetValue(typeof(T), out var found))
        {
            // ComponentJobQueueSettings are the settings of ComponentJobQueue
            string owner = typeof(T).Name.Replace("Settings", string.Empty);
            found = components.ContainsKey(owner) ? Activator.CreateInstance(typeof(T), components.Get<JsonObject>(owner)) : null;
            settings[typeof(T)] = found;
        }
        return (T) found;
    }

    /// <summary> What the player can build of it at his level, or null </summary>
    public EntityBuildData GetPack(Player _player)
    {
        EntityBuildData pack = null;
        foreach (var p in Packs)
        {
            if (p.Level <= _player.level)
                pack = p;
        }
        return pack;
    }

    /// <summary> Sets the behaviour's fields from the content </summary>
    public void ApplyFields(EntityBase _entity)
    {
        ContentFields.Apply(_entity, fields);
    }

    /// <summary> A new view object: its components with their fields set </summary>
    public GameObject CreateView()
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<EntityView>();
        if (components.ContainsKey("ComponentMapObject"))
            go.AddComponent<MapObject>();
        foreach (var pair in view)
        {
            var type = ContentFields.FindType(pair.Key);
            if (type != null && go.GetComponent(type) == null)
                go.AddComponent(type);
        }
        foreach (var pair in view)
        {
            var type = ContentFields.FindType(pair.Key);
            if (type != null)
                ContentFields.Apply(go.GetComponent(type), pair.Value as JsonObject);
        }
        return go;
    }

    public static EntityData Create(JsonObject _data)
    {
        var data = ScriptableObject.CreateInstance<EntityData>();
        data.id = _data.Get("id", -1);
        data.name = _data.Get("name", string.Empty);
        data.icon = new Sprite {name = data.name};
        data.Category = _data.Get("category", string.Empty).Cast(EntityCategory.None);
        data.Level = _data.Get("level", 1);
        data.Behaviour = ContentFields.FindType(_data.Get("behaviour", "EntityStatic"));
        data.components = _data.Get("components", new JsonObject());
        data.fields = _data.Get<JsonObject>("fields");
        data.view = _data.Get("view", new JsonObject());
        foreach (JsonObject pack in _data.Get("packs", new JsonArray()))
            data.Packs.Add(new EntityBuildData(data, pack));
        return data;
    }
}

/// <summary> How many of an entity can be built from a level, and for what </summary>
public class EntityBuildData
{
    public readonly EntityData Entity;
    public readonly int Level;
    /// <summary> The currency of the price </summary>
    public readonly ItemData itemType;
    public readonly int price;

    public EntityBuildData(EntityData _entity, JsonObject _data)
    {
        Entity = _entity;
        Level = _data.Get("level", _entity.Level);
        itemType = ItemDatabase.instance[_data.Get("item", ItemDatabase.instance.basicCurrencyId)];
        price = _data.Get("price", 0);
    }
}

/// <summary> The kinds of entities, filled from Content/entities.json </summary>
public class EntityDatabase
{
    private static EntityDatabase loaded;

    public static EntityDatabase instance => loaded ?? (loaded = new EntityDatabase(Content.Read("entities")));

    public readonly List<DatabaseEntry> entries = new List<DatabaseEntry>();
    /// <summary> The entities that stand on a new player's map </summary>
    public readonly JsonArray Map;

    public class NewsReport
    {
        /// <summary> Entities of which more can be built from this level </summary>
        public readonly List<EntityBuildData> IncreasedCapacity = new List<EntityBuildData>();
        /// <summary> Entities that can be built from this level </summary>
        public readonly List<EntityData> NewEntities = new List<EntityData>();
    }

    private EntityDatabase(JsonObject _content)
    {
        foreach (JsonObject entry in _content.Get("entities", new JsonArray()))
            entries.Add(EntityData.Create(entry));
        Map = _content.Get("map", new JsonArray());
    }

    public EntityData this[int _id] => (EntityData) entries.Find(_e => _e.id == _id);

    /// <summary> The entries whose behaviour is T or derives from it </summary>
    public IList<DatabaseEntry> GetByBehaviour<T>() where T : EntityBase
    {
        return entries.FindAll(_e => typeof(T).IsAssignableFrom(((EntityData) _e).Behaviour));
    }

    /// <summary> What the level _level brings: new entities and more room for known ones </summary>
    public static NewsReport GetNews(int _level)
    {
        var report = new NewsReport();
        foreach (EntityData entity in instance.entries)
        {
            if (entity.Level == _level)
                report.NewEntities.Add(entity);
            foreach (var pack in entity.Packs)
            {
                if (pack.Level == _level && pack.Level > entity.Level)
                    report.IncreasedCapacity.Add(pack);
            }
        }
        return report;
    }
}

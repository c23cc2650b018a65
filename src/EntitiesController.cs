using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The entities of the player's map. A new map holds the entities of the content's map; the save
/// keeps each entity's state by its ID, the entities built later and the ones removed.
/// </summary>
public class EntitiesController : PlayerStored
{
    public new const string NameShort = "en";
    public new const string NameFull = "Entities";

    private readonly List<EntityBase> entities = new List<EntityBase>();
    /// <summary> IDs of the content's entities that were removed from the map </summary>
    private readonly List<int> removed = new List<int>();
    private Transform mapRoot;

    /// <summary> The parent of the view objects on the map </summary>
    public Transform MapRoot => mapRoot != null ? mapRoot : (mapRoot = new GameObject("Map").transform);

    #region Queries
    public List<T> GetEntities<T>() where T : class
    {
        var result = new List<T>();
        foreach (var entity in entities)
        {
            if (entity is T found)
                result.Add(found);
        }
        return result;
    }

    public List<EntityBase> GetEntities(EntityCategory _category)
    {
        return entities.FindAll(_e => _e.EntityData.Category == _category);
    }

    public T GetEntity<T>() where T : EntityBase
    {
        return (T) entities.Find(_e => _e is T);
    }

    /// <summary> The entity of that kind (EntityData name) or of that name on the map </summary>
    public EntityBase GetEntity(string _name)
    {
        return entities.Find(_e => _e.EntityData.name == _name || _e.Name == _name);
    }

    public EntityBase GetEntityByID(int _id)
    {
        return entities.Find(_e => _e.ID == _id);
    }

    /// <summary> Where the content places the entity of that ID; null for a built one </summary>
    public static Vector3? GetDefaultPosition(int _id)
    {
        var entry = MapEntry(_id);
        return entry != null ? ContentFields.Vector(entry.Get<JsonArray>("position")) : (Vector3?) null;
    }

    private static JsonObject MapEntry(int _id)
    {
        foreach (JsonObject entry in EntityDatabase.instance.Map)
        {
            if (entry.Get("id", -1) == _id)
                return entry;
        }
        return null;
    }
    #endregion

    #region Creation
    /// <summary> An entity of _data with its components; _id below 0 takes a free one </summary>
    public EntityBase CreateEntity(EntityData _data, int _id, Vector3 _position, string _name)
    {
        if (_id < 0)
            _id = FreeID();
        var go = new GameObject(_data.name + "_" + _id + " (entity)");
        go.transform.SetParent(transform, false);
        var entity = (EntityBase) go.AddComponent(_data.Behaviour);
        foreach (var componentName in _data.ComponentNames)
        {
            var type = ContentFields.FindType(componentName);
            if (type != null && go.GetComponent(type) == null)
                go.AddComponent(type);
        }
        entities.Add(entity);
        entity.Setup(this, _data, _id, _position, _name ?? _data.name + "_" + _id);
        return entity;
    }

    private int FreeID()
    {
        int id = 1;
        foreach (JsonObject entry in EntityDatabase.instance.Map)
            id = Mathf.Max(id, entry.Get("id", 0) + 1);
        foreach (var entity in entities)
            id = Mathf.Max(id, entity.ID + 1);
        return id;
    }

    /// <summary> Called by an entity that leaves the map </summary>
    public void Remove(EntityBase _entity)
    {
        entities.Remove(_entity);
        if (MapEntry(_entity.ID) != null && !removed.Contains(_entity.ID))
            removed.Add(_entity.ID);
    }

    private void Clear()
    {
        foreach (var entity in entities)
            entity.Destroy(true);
        entities.Clear();
        removed.Clear();
    }
    #endregion

    #region Save / Load
    public override JsonObject Serialize()
    {
        var json = new JsonObject();
        foreach (var entity in entities)
        {
            var data = entity.Serialize();
            if (data != null)
                json[entity.ID.ToString()] = data;
        }
        if (removed.Count > 0)
        {
            var list = new JsonArray();
            foreach (var id in removed)
                list.Add(id);
            json["-"] = list;
        }
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        Clear();
        var database = EntityDatabase.instance;
        foreach (var id in _data != null ? _data.Get("-", new JsonArray()) : new JsonArray())
            removed.Add(id.Cast(0));

        var loaded = new List<KeyValuePair<EntityBase, JsonObject>>();
        foreach (JsonObject entry in database.Map)
        {
            int id = entry.Get("id", -1);
            if (removed.Contains(id))
                continue;
            var entity = CreateEntity(database[entry.Get("entity", -1)], id, ContentFields.Vector(entry.Get<JsonArray>("position")), entry.Get<string>("name"));
            loaded.Add(new KeyValuePair<EntityBase, JsonObject>(entity, _data?.Get<JsonObject>(id.ToString())));
        }
        if (_data != null)
        {
            foreach (var pair in _data)
            {
                if (!int.TryParse(pair.Key, out int id) || MapEntry(id) != null || !(pair.Value is JsonObject saved))
                    continue;
                var data = database[saved.Get("e", -1)];
                if (data == null)
                {
                    Debug.LogError("Unknown entity in the save: " + saved.ToJson());
                    continue;
                }
                var entity = CreateEntity(data, id, ContentFields.Vector(saved.Get<JsonArray>("p")), null);
                loaded.Add(new KeyValuePair<EntityBase, JsonObject>(entity, saved));
            }
        }
        foreach (var pair in loaded)
            pair.Key.Deserialize(pair.Value);
    }
    #endregion
}

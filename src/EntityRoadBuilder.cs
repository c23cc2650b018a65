/*
 * Places a road piece under the pointer and hands it to the matching road system. CreateDraggable
 * spawns the builder at a snapped nav coordinate, and ApplyEntity copies the entity's pack,
 * footprint and drag rule into it. The map object's drag then ends either in BuildRoad or in
 * destroying the builder. BuildRoad passes the builder and its view position to the highway or
 * path singleton, chosen by entity name, and then destroys itself. TakeMoney charges the pack
 * price for a given number of tiles.
 */
using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using Pathfinding;
using UIExtensions;
using UnityEngine;

[RequireComponent(typeof(Mimenia.SDK.Entities.ComponentJobQueue), typeof(Mimenia.SDK.Entities.ComponentMapObject))]
public class EntityRoadBuilder : Mimenia.SDK.Entities.EntityBase
{
    public event Action OnPlaced;

    public int EntityID;
    public EntityData Entity
    {
        get { return EntityDatabase.instance[EntityID]; }
        set
        {
            EntityID = value.id;
        }
    }

    public EntityBuildData Pack { get; private set; }

    public static EntityRoadBuilder CreateDraggable(EntityData _entity)
    {
        var roadBuilders = EntityDatabase.instance.GetByBehaviour<EntityRoadBuilder>();

        if (roadBuilders == null || roadBuilders.Count == 0)
        {
            Debug.LogError("Can't find object with EntityRoadBuilder behaviour in the database!");
            return null;
        }

        DatabaseEntry buildableEntity = null;

        // The loop does not stop at a hit, so when several entries share the name, the last one
        // wins.
        foreach (var entry in roadBuilders)
        {
            if (entry.name == _entity.name)
                buildableEntity = entry;
        }

        var entityData = (EntityData)buildableEntity;

        var position = GameCamera.instance.ScreenPointToNavCoord();
        // The footprint is rounded up before snapping, so a 1.5 by 1.5 object snaps as 2 by 2.
        position = Map.SnapToNavGrid(position, entityData.GetSettings<Mimenia.SDK.Entities.ComponentMapObjectSettings>().Size.Ceil());

        var builder = (EntityRoadBuilder)Mimenia.SDK.Entities.EntityBase.Create(entityData, position);
        builder.ApplyEntity(_entity);
        var view = builder.ViewObjectCreate(_entity);
        var mapObject = view.GetComponent<MapObject>();
        // The first callback builds the road and the second destroys the builder.
        mapObject.StartDrag(() =>
        {
            builder.BuildRoad();
        }, () =>
        {
            builder.Destroy();
        });

        builder.OnPlaced.Execute();
        return builder;
    }

    public void ApplyEntity(EntityData _entity)
    {
        Entity = _entity;

        Pack = _entity.GetPack(Player);
        var map = GetData<Mimenia.SDK.Entities.ComponentMapObjectData>();
        var mapSettings = _entity.GetSettings<Mimenia.SDK.Entities.ComponentMapObjectSettings>();
        // Width and depth come from the footprint, while the height comes from TentHeight.
        map.CustomMapSize = new Vector3(mapSettings.Size.x, mapSettings.TentHeight, mapSettings.Size.z);
        ApplyLogic();
    }

    private void ApplyLogic()
    {
        var mapSetting = Entity.GetSettings<Mimenia.SDK.Entities.ComponentMapObjectSettings>();
        if (mapSetting != null)
        {
            var logic = mapSetting.GetDragLogic();
            if (logic != null)
                GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().IsNodeAvailable = (_node, _data, _mapObject) => logic(_node, Entity, _mapObject);
        }
    }

    public bool TakeMoney(int tileCount, Action payAccepted, Action payDenied)
    {
        // The price scales with the tiles: a price of 5 over 12 tiles removes 60 items of the
        // pack's type.
        if (
        Player.Items.RemoveItem(Pack.itemType.id, Pack.price * tileCount, ViewGameObject, StatisticTag.DRAGGABLE))
            return true;

        // When the player's stock is short, the view is dropped and the same amount goes to
        // Payment. False is returned at once, and any later outcome arrives only through
        // payAccepted or payDenied.
        ViewObjectDestroy();
        Payment.Pay(new Mimenia.SDK.Items.Item(Pack.itemType, Pack.price * tileCount), StatisticTag.DRAGGABLE, payAccepted, payDenied, ViewGameObject);
        return false;
    }

    public void BuildRoad()
    {
        // A negative id means no entity was applied, so there is no name to route on.
        if (EntityID < 0)
        {
            Debug.LogError("Can't start constuction. Entity is not assigned!");
            Destroy();
            return;
        }

        ViewObjectDestroy();

        // Only the names Highway and Path are routed; any other entity is destroyed without adding
        // a point.
        switch (Entity.name)
        {
            case "Highway":
                TheRoad.Instance.RoadBuilder = this;
                TheRoad.Instance.AddPoint(ViewObjectPosition);
                break;

            case "Path":
                Mimenia.SDK.Road.Path.Instance.RoadBuilder = this;
                Mimenia.SDK.Road.Path.Instance.AddPoint(ViewObjectPosition);
                break;

            default:
                break;
        }

        // The builder is destroyed on every path once the switch is done, and the road singletons
        // keep the reference set above.
        Destroy();
    }
}

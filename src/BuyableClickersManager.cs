using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary> The pastures in which walking producers roam, from Content/clickers.json </summary>
public class BuyableClickersManager
{
    private static BuyableClickersManager loaded;

    public static BuyableClickersManager Instance => loaded ?? (loaded = new BuyableClickersManager(Content.Read("clickers") ?? new JsonObject()));

    /// <summary> A box on the map (x and z; y is the ground) </summary>
    public class Area
    {
        public Vector3 center;
        public Vector3 size;

        public bool Contains(Vector3 _point)
        {
            return Mathf.Abs(_point.x - center.x) <= size.x * 0.5f && Mathf.Abs(_point.z - center.z) <= size.z * 0.5f;
        }

        public Vector3 GetRandomPoint()
        {
            return new Vector3(center.x + Random.Range(-0.5f, 0.5f) * size.x, center.y, center.z + Random.Range(-0.5f, 0.5f) * size.z);
        }
    }

    private readonly List<Area> areas = new List<Area>();

    private BuyableClickersManager(JsonObject _data)
    {
        foreach (JsonObject area in _data.Get("areas", new JsonArray()))
            areas.Add(new Area {center = ContentFields.Vector(area.Get<JsonArray>("center")), size = ContentFields.Vector(area.Get<JsonArray>("size"), Vector3.one)});
    }

    /// <summary> The pasture whose centre is nearest to the entity </summary>
    public Area GetNearestArea(EntityBase _entity)
    {
        Area nearest = null;
        foreach (var area in areas)
        {
            if (nearest == null || (area.center - _entity.ViewObjectPosition).sqrMagnitude < (nearest.center - _entity.ViewObjectPosition).sqrMagnitude)
                nearest = area;
        }
        return nearest;
    }
}

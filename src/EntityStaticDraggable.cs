/*
 * Entity that the player can drag on the map and that is left out of the save while it still
 * stands at its default spot.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityStaticDraggable : EntityBase
{
    protected ComponentMapObjectData Map;

    protected override void Init()
    {
        base.Init();
        Map = GetData<ComponentMapObjectData>();

        if (Map != null)
        {
            Map.IsDraggable = true;
        }
    }

    public override JsonObject Serialize()
    {
        var defPosition = EntitiesController.GetDefaultPosition(ID);

        if (defPosition.HasValue)
        {
            // 0.05 is a squared distance, so anything closer than about 0.22 units counts as
            // unmoved.
            if ((defPosition.Value - ViewObjectPosition).sqrMagnitude < 0.05f)
            {
                return null;
            }
        }

        return base.Serialize();
    }
}

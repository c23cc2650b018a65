using System.Collections.Generic;
using Mimenia.SDK.Entities;

/// <summary> A pen for one kind of animal; its animals are the ones of that kind that belong to it </summary>
public class EntityYard : EntityStatic
{
    /// <summary> The kind of animal it keeps </summary>
    [Id(typeof(EntityDatabase))] public int UnitId = -1;

    public EntityData UnitType => EntityDatabase.instance[UnitId];

    public List<EntityAnimal> Units => Controller.GetEntities<EntityAnimal>().FindAll(_animal => _animal.Yard == this);
}

/// <summary> An animal in a yard: fed, it produces; it wanders the yard as its unit </summary>
public class EntityAnimal : EntityProducer
{
    /// <summary> The walker of its view </summary>
    public Unit unit => GetViewComponent<Unit>();

    /// <summary> The nearest yard that keeps its kind </summary>
    public EntityYard Yard
    {
        get
        {
            EntityYard nearest = null;
            foreach (var yard in Controller.GetEntities<EntityYard>())
            {
                if (yard.UnitType == EntityData && (nearest == null
                    || (yard.ViewObjectPosition - ViewObjectPosition).sqrMagnitude < (nearest.ViewObjectPosition - ViewObjectPosition).sqrMagnitude))
                    nearest = yard;
            }
            return nearest;
        }
    }

    protected override void OnViewEnable()
    {
        var yardUnit = unit as YardUnit;
        if (yardUnit != null && Yard != null)
            yardUnit.AutomaticWalkTarget = Yard.ViewGameObject;
        base.OnViewEnable();
    }
}

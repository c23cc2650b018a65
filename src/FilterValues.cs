using Mimenia.SDK.Tools;

/// <summary> Tuning values of entity kinds (size, speed, charges...), by entity name, from Content/filters.json </summary>
public static class FilterValues
{
    private static JsonObject values;

    private static JsonObject Of(EntityData _entity)
    {
        if (values == null)
            values = Content.Read("filters") ?? new JsonObject();
        return values.Get<JsonObject>(_entity.name);
    }

    public static float GetValue(EntityData _entity, string _name, float _default)
    {
        var of = Of(_entity);
        return of != null ? of.Get(_name, _default) : _default;
    }

    public static int GetValue(EntityData _entity, string _name, int _default)
    {
        var of = Of(_entity);
        return of != null ? of.Get(_name, _default) : _default;
    }
}

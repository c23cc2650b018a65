namespace Mimenia.SDK.Entities
{
    /// <summary> The kinds of buildings; windows and drags work on one category at a time </summary>
    public enum EntityCategory
    {
        None,
        Farm,
        Residential,
        Plant,
        Production,
        Decoration
    }

    /// <summary> The state of an entity; BROKEN also stands for a hidden one </summary>
    public enum EntityState
    {
        NONE,
        IDLE,
        BROKEN
    }
}

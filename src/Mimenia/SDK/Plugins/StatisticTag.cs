namespace Mimenia.SDK.Plugins
{
    /// <summary> Why items changed hands; passed with every change for the statistics </summary>
    public enum StatisticTag
    {
        None,
        BUILD,
        DESTROY,
        DRAGGABLE,
        RECIPE,
        RECIPE_SPEEDUP,
        START_PRODUCE,
        QUEST,
        Quest,
        BONUS,
        bonus,
        GameReward,
        PROMO,
        Farm,
        Mine,
        InJob,
        OutJob,
        SLOTBUY,
        AREA_BUY,
        AREA_SPEEDUP,
        PURCHASE,
        STORAGE
    }
}

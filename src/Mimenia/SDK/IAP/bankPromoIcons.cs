namespace Mimenia.SDK.IAP
{
    /// <summary> The sticker that the bank shows on a bundle </summary>
    public enum bankPromoIcons
    {
        NONE,
        BEST,
        HIT,
        HOT,
        NEW
    }
}

using UnityEngine;

/// <summary> The gem prices of coins and of time, by the rates of Content/items.json </summary>
public static class GamePricing
{
    /// <summary> The gems worth the coins, rounded up </summary>
    public static int CoinPrice(int _coins)
    {
        return Mathf.CeilToInt((float)_coins / ItemDatabase.instance.coinsPerGem);
    }

    /// <summary> The gems that skip the seconds left, rounded up; nothing when no time is left </summary>
    public static int SpeedUpPrice(long _seconds)
    {
        return _seconds <= 0 ? 0 : Mathf.CeilToInt((float)_seconds / ItemDatabase.instance.secondsPerGem);
    }
}

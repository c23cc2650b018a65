using System;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// One special offer: the good it sells, the regular good it is compared with, the discount,
    /// the currency it gives, how long it runs and whom it is for.
    /// </summary>
    [Serializable]
    public class OfferType
    {
        public string _tag;
        public VirtualGood myGood;
        public VirtualGood baseGood;
        /// <summary> Discount against baseGood, in percent </summary>
        public int sale;
        [Id(typeof(ItemDatabase))]
        public int myCurrency;
        /// <summary> Seconds the offer runs </summary>
        public long offerTime;
        [EnumFlags]
        public PlayerValue.SpendingType spending;
        public int LevelStart;
    }
}

/*
 * Serializable record grouping the fence tiles of one house under a house id and fence id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Fences
{
    [Serializable]
    public class HouseFence
    {
        public ushort HouseId;
        public int FenceID;
        [HideInInspector] public List<FenceTile> FenceTiles = new List<FenceTile>();
    }
}

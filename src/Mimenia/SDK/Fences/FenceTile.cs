/*
 * Plain data record tying one pathfinding graph node and direction to its game object, fence view
 * and owning fence.
 */
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences
{
    public class FenceTile
    {
        public GraphNode Node { get; set; }

        public Direction Direction { get; set; }

        public GameObject go { get; set; }

        public FenceView View { get; set; }

        public HouseFence Fence;
    }
}

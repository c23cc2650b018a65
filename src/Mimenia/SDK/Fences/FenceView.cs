/*
 * Map object for one fence tile that can show either a door or a fence sprite and passes taps on
 * to the house fence builder. Set registers it with MapSimple at its tile node's position, so Tile
 * and its Node must be assigned first; OnDestroy removes it from the map again.
 */
using Pathfinding.Util;
using UnityEngine;

namespace Mimenia.SDK.Fences
{
    public class FenceView : MonoBehaviour, IMapObject
    {
        private static UnityEngine.Vector3 size = new UnityEngine.Vector3(.5f, 0, .5f);

        [SerializeField]
        private Sprite Door;

        [SerializeField]
        private Sprite Fence;

        public FenceTile Tile;

        /// <summary>
        /// The explicit interface member routes map taps to the private handler.
        /// </summary>
        void IClickable.OnTap()
        {
            OnTap();
        }

        private void OnTap()
        {
            HouseFenceBuilder.Instance.OnClick(this);
        }

        /// <summary>
        /// Returns false and leaves the sprite unchanged when no door sprite is assigned, so
        /// callers can tell whether the tile became a door.
        /// </summary>
        public bool SetDoor()
        {
            if (Door != null)
            {
                var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                spriteRenderer.sprite = Door;
                return true;
            }

            return false;
        }

        public void SetFence()
        {
            if (Fence != null)
            {
                var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                spriteRenderer.sprite = Fence;
            }
        }

        public void Set()
        {
            MapSimple.Instance.ObjectPut(this, (Vector3)Tile.Node.position);
        }

        private void OnDestroy()
        {
            MapSimple.Instance.ObjectRemove(this);
        }

        GameObject IMapObject.gameObject => base.gameObject;
        Transform IMapObject.transform => base.transform;
        public Vector3 Size => size;
        public bool IsClickable => true;
        public bool IsDynamic => false;
    }
}

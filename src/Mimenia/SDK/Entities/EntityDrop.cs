/*
 * Sealed EntityProduction with one constructor for each source of a drop: a recipe, another
 * production, an item with a count, or saved JSON read through Deserialize.
 */
namespace Mimenia.SDK.Entities
{
    public sealed class EntityDrop : EntityProduction
    {
        public EntityDrop()
        {
        }
        public EntityDrop(ItemCraftData _drop) : base(_drop)
        {
        }

        public EntityDrop(EntityProduction _drop) : base(_drop)
        {
        }

        /// <summary>
        /// Copies item and count from the other drop, then replaces the count.
        /// </summary>
        public EntityDrop(EntityDrop _drop, int _count) : base(_drop)
        {
            Count = _count;
        }

        public EntityDrop(ItemData _item, int _count)
        {
            AsItem = _item;
            Count = _count;
        }
        public EntityDrop(JsonObject _data)
        {
            Deserialize(_data);
        }
    }
}

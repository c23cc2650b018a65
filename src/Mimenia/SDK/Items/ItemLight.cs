/*
 * Holds a serializable id and count pair that converts lazily to an Item and reuses that first
 * conversion.
 */
using System.Collections.Generic;

namespace Mimenia.SDK.Items
{
    [System.Serializable]
    public class ItemLight
    {
        private Item asItem;

        public int id;
        public int Count;

        public Item AsItem
        {
            get
            {
                // The Item is built once from id and Count as they are at that moment, so later
                // changes to either field are not reflected.
                return asItem ?? (asItem = new Item(id, Count));
            }
        }

        public static implicit operator Item (ItemLight _item)
        {
            if (_item == null)
                return null;

            return _item.AsItem;
        }

        public ItemData Data { get { return AsItem != null ? AsItem.Data : null; } }
        public static Item[] AsItems(IList<ItemLight> _items)
        {
            Item[] items = new Item[_items.Count];

            for (int i = _items.Count - 1; i >= 0; i--)
                items[i] = _items[i].AsItem;

            return items;
        }
    }
}

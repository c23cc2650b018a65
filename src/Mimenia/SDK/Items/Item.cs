using System;

namespace Mimenia.SDK.Items
{
    /// <summary> How an addition treats the storage capacity </summary>
    public enum ProcessMethod
    {
        /// <summary> Added whatever the room </summary>
        NoCheck,
        /// <summary> Refused when the storage has no room </summary>
        Reject,
        /// <summary> Refused when there is no room, and the storage window offers to extend it </summary>
        ExpandStorage,
        /// <summary> A gift that is added whatever the room </summary>
        Free,
        /// <summary> A reward put into the storage whatever the room </summary>
        AddPool
    }

    /// <summary> How the change of an item is shown to the player </summary>
    public enum DisplayType
    {
        /// <summary> Flies between the object and its counter </summary>
        Normal,
        /// <summary> Falls out of the object as a drop </summary>
        Drop,
        /// <summary> The counter changes without an effect </summary>
        Hidden,
        /// <summary> Nothing is shown, not even the counter's animation </summary>
        DoNotShow
    }

    /// <summary> An amount of one item; the count is kept in a ProtectedValue </summary>
    [Serializable]
    public class Item
    {
        public int id;
        public ProtectedValue Count;

        public Item()
        {
        }

        public Item(int _id, int _count = 0)
        {
            id = _id;
            Count = _count;
        }

        public Item(ItemData _data, int _count) : this(_data != null ? _data.id : -1, _count)
        {
        }

        public Item(Item _item) : this(_item.id, _item.Count)
        {
        }

        public Item(JsonObject _data) : this(_data.Get("i", -1), _data.Get("c", 0))
        {
        }

        public ItemData Data => ItemDatabase.instance[id];

        public ItemCategory Category => Data != null ? Data.Category : ItemCategory.None;

        public virtual JsonObject Serialize()
        {
            return new JsonObject { { "i", id }, { "c", (int)Count } };
        }

        public static Item operator +(Item _item, int _count)
        {
            return new Item(_item.id, _item.Count + _count);
        }

        public override string ToString()
        {
            return (Data != null ? Data.name : id.ToString()) + " x" + Count;
        }
    }
}

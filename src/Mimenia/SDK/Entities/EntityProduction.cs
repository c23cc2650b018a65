/*
 * Holds an item and a count, keeping the integer id and its ItemData in step. Setting ID looks the
 * data up in ItemDatabase, and setting AsItem takes its id, or -1 for null. It converts implicitly
 * to Item and is saved as JSON under "i" and "c".
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class EntityProduction : ISerializable<JsonObject>
    {
        /// <summary>
        /// -1 means no item; AsItem sets it back to -1 when given null.
        /// </summary>
        protected int id = -1;
        protected ItemData asItem;
        public int Count;

        public EntityProduction()
        {
        }
        public EntityProduction(EntityProduction _drop)
        {
            id = _drop.ID;
            asItem = _drop.AsItem;
            Count = _drop.Count;
        }
        public EntityProduction(ItemCraftData _data)
        {
            // Item and count come from the recipe's output Item, so _data and its Item must be
            // non-null.
            asItem = _data.Item.Data;
            id = AsItem.id;
            Count = _data.Item.Count;
        }

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                asItem = ItemDatabase.instance[id];
            }
        }

        public ItemData AsItem
        {
            get
            {
                return asItem;
            }
            set
            {
                asItem = value;
                id = (asItem != null ? asItem.id : -1);
            }
        }

        [Obsolete("Use field Count")]
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// Builds a new Item from the current item and count on each conversion.
        /// </summary>
        public static implicit operator Item(EntityProduction _prod)
        {
            return new Item(_prod.AsItem, _prod.Count);
        }

        #region Serialization

        public virtual JsonObject Serialize()
        {
            JsonObject json = new JsonObject
            {
                { "i", ID }
            };
            // A negative count is not written; on load a missing count becomes 1.
            if (Count >= 0)
            {
                json.Add("c", Count);
            }
            return json;
        }

        public virtual void Deserialize(JsonObject _data)
        {
            // Assigning through ID also fills asItem from ItemDatabase. Example: {"i":7} loads ID
            // 7 and, having no "c", Count 1.
            ID = _data.Get("i", -1);
            Count = _data.Get("c", -1);
            // Missing or negative counts load as 1.
            if (Count < 0)
            {
                Count = 1;
            }
        }
        #endregion

    }
}

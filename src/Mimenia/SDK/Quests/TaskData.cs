using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    /// <summary> A generator of orders: the goods it may ask for and the goods it may give, in a category </summary>
    public class TaskData : DatabaseEntry
    {
        /// <summary> Items of the database by id </summary>
        public class ItemList
        {
            public readonly List<int> Ids = new List<int>();

            public List<ItemData> GetItems()
            {
                var items = new List<ItemData>(Ids.Count);
                foreach (int id in Ids)
                {
                    var data = ItemDatabase.instance[id];
                    if (data)
                        items.Add(data);
                }
                return items;
            }
        }

        public QuestType Category;
        /// <summary> The goods that an order may ask for </summary>
        public readonly ItemList RequestList = new ItemList();
        /// <summary> The goods that an order may give besides its currencies </summary>
        public readonly ItemList RewardList = new ItemList();

        /// <summary> {"id", "name", "category", "items": [ids], "rewards": [ids]} </summary>
        public static TaskData Create(JsonObject _data)
        {
            var task = CreateInstance<TaskData>();
            task.id = _data.Get("id", -1);
            task.name = _data.Get("name", string.Empty);
            task.Category = _data.Get("category", string.Empty).Cast(QuestType.Wharf);
            foreach (var id in _data.Get("items", new JsonArray()))
                task.RequestList.Ids.Add(id.Cast(-1));
            foreach (var id in _data.Get("rewards", new JsonArray()))
                task.RewardList.Ids.Add(id.Cast(-1));
            return task;
        }
    }
}

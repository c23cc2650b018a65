using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
    /// <summary> The kinds of orders; the task database's category index is this value </summary>
    public enum QuestType : byte
    {
        Wharf
    }

    public enum QuestState
    {
        Active,
        Complete
    }

    /// <summary> Whether a reward is shown before the order is complete </summary>
    public enum QuestRewardVisibility
    {
        Normal,
        Hidden
    }

    /// <summary> One order of a player: the goods it asks for, what it gives, and its state </summary>
    public class QuestInfo
    {
        public readonly TaskData Task;
        public readonly List<Item> Items = new List<Item>();
        public readonly List<Item> Rewards = new List<Item>();
        /// <summary> The ids of the rewards shown only once the order is complete </summary>
        public readonly List<int> HiddenRewards = new List<int>();
        public QuestState state = QuestState.Active;

        public QuestInfo(TaskData _task)
        {
            Task = _task;
        }

        public QuestInfo(JsonObject _data) : this(TaskDatabase.instance[_data.Get("t", -1)])
        {
            state = (QuestState) _data.Get("s", 0);
            foreach (JsonObject item in _data.Get("i", new JsonArray()))
                Items.Add(new Item(item));
            foreach (JsonObject item in _data.Get("r", new JsonArray()))
                Rewards.Add(new Item(item));
            foreach (var id in _data.Get("h", new JsonArray()))
                HiddenRewards.Add(id.Cast(-1));
        }

        public bool IsHidden(Item _reward) => state != QuestState.Complete && HiddenRewards.Contains(_reward.id);

        /// <summary> Gives the order's goods (buying what is short for gems) and marks it complete </summary>
        public void Fill(UnityEngine.GameObject _obj, System.Action _onFilled)
        {
            if (state != QuestState.Active)
                return;
            Payment.Pay(Items, Plugins.StatisticTag.QUEST, () =>
            {
                state = QuestState.Complete;
                _onFilled.Execute();
            }, null, _obj);
        }

        public JsonObject Serialize()
        {
            var items = new JsonArray();
            foreach (var item in Items)
                items.Add(item.Serialize());
            var rewards = new JsonArray();
            foreach (var item in Rewards)
                rewards.Add(item.Serialize());
            var hidden = new JsonArray();
            foreach (int id in HiddenRewards)
                hidden.Add(id);
            return new JsonObject {{"t", Task != null ? Task.id : -1}, {"s", (int) state}, {"i", items}, {"r", rewards}, {"h", hidden}};
        }
    }
}

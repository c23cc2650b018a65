using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using Arg = Expression.Arg;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// The player's tasks, such as the wharf's orders: it makes orders from the task database for
    /// the player's level and counts, by task name, the orders made.
    /// </summary>
    public class Tasks : PlayerRecords
    {
        public new const string NameShort = "ts";
        public new const string NameFull = "Tasks";

        /// <summary>
        /// A new order of the task: goods worth about TaskPrice in TaskSize places, paid with the
        /// category's currencies and, by chance, with goods of the task's reward list.
        /// </summary>
        public QuestInfo AddQuest(TaskData _task)
        {
            var quest = new QuestInfo(_task);
            var settings = TaskDatabase.instance.Settings.Find(_s => _s.Category == _task.Category) ?? new TaskDatabase.CategorySettings();
            double level = Player.level, random = Random.Range(0f, 1f);
            var L = new Arg("L", level);
            var R = new Arg("R", random);

            double priceFull = settings.TaskPrice.Evaluate(L, R);
            int size = Mathf.Max(1, settings.TaskSize.EvaluateToInt(R, L));
            double price = 0;
            var asked = Pick(_task.RequestList, settings.TaskWeightFormula, Mathf.Min(settings.TaskPositionsMax.EvaluateToInt(R, L), size), level);
            for (int i = 0; i < asked.Count; i++)
            {
                var item = asked[i];
                // The places are shared out evenly, the first goods taking what is left over.
                int places = size / asked.Count + (i < size % asked.Count ? 1 : 0);
                var l = new Arg("l", item.Level);
                var P = new Arg("P", PositionPrice(settings.TaskPositionPrice, item, L, R, l, new Arg("S", places)));
                int count = Mathf.Max(1, settings.TaskItemCount.EvaluateToInt(P, l, new Arg("PF", priceFull), new Arg("S", places), new Arg("SF", size), L, R));
                quest.Items.Add(new Item(item, count));
                price += item.BasicPrice * count;
            }

            foreach (var currency in settings.CurrencyRewards)
            {
                if (!currency.Type)
                    continue;
                double amount = 0;
                foreach (var item in quest.Items)
                    amount += currency.PriceFormula.Evaluate(L, new Arg("l", item.Data.Level), new Arg("P", item.Data.BasicPrice), new Arg("C", (int) item.Count));
                AddReward(quest, new Item(currency.Type, Mathf.RoundToInt((float) amount)), currency.Visibility);
            }

            if (Random.Range(0f, 1f) < settings.ItemDropProbability.Evaluate(new Arg("P", price), new Arg("PF", priceFull), R, L))
            {
                int rewardSize = Mathf.Max(1, settings.RewardSize.EvaluateToInt(R, L));
                var given = Pick(_task.RewardList, settings.RewardWeightFormula, Mathf.Min(settings.RewardPositionsMax.EvaluateToInt(R, L), rewardSize), level);
                for (int i = 0; i < given.Count; i++)
                {
                    var item = given[i];
                    int places = rewardSize / given.Count + (i < rewardSize % given.Count ? 1 : 0);
                    var l = new Arg("l", item.Level);
                    var P = new Arg("P", PositionPrice(settings.RewardPositionPrice, item, L, R, l, new Arg("S", places)));
                    int count = settings.RewardItemCount.EvaluateToInt(L, l, P, new Arg("PF", priceFull), new Arg("S", places), new Arg("SF", rewardSize), R);
                    AddReward(quest, new Item(item, count), QuestRewardVisibility.Normal);
                }
            }

            Records[_task.name] = Records.GetOrDefault(_task.name, 0L) + 1;
            return quest;
        }

        private static void AddReward(QuestInfo _quest, Item _reward, QuestRewardVisibility _visibility)
        {
            if (_reward.Count <= 0)
                return;
            _quest.Rewards.Add(_reward);
            if (_visibility == QuestRewardVisibility.Hidden)
                _quest.HiddenRewards.Add(_reward.id);
        }

        /// <summary> The unit price of the goods: the formula's when it has one, else the item's own </summary>
        private static double PositionPrice(Expression _formula, ItemData _item, params Arg[] _args)
        {
            if (string.IsNullOrEmpty(_formula.ToString()))
                return _item.BasicPrice;
            var args = new List<Arg>(_args) {new Arg("P", _item.BasicPrice)};
            return _formula.Evaluate(args.ToArray());
        }

        /// <summary> Up to _count different goods of the list open at the level, drawn by the weight formula (evenly without one) </summary>
        private List<ItemData> Pick(TaskData.ItemList _list, Expression _weight, int _count, double _level)
        {
            var open = _list.GetItems().FindAll(_i => _i.Level <= _level);
            var picked = new List<ItemData>();
            while (picked.Count < _count && open.Count > 0)
            {
                var weights = new List<double>(open.Count);
                double sum = 0;
                foreach (var item in open)
                {
                    double weight = string.IsNullOrEmpty(_weight.ToString()) ? 1 : _weight.Evaluate(new Arg("W", item.Weightless ? 0 : 1), new Arg("l", item.Level), new Arg("L", _level), new Arg("C", Player.Items.ItemCount(item.id)));
                    weights.Add(weight);
                    sum += weight;
                }
                double roll = Random.Range(0f, 1f) * sum;
                int index = 0;
                while (index < open.Count - 1 && (roll -= weights[index]) >= 0)
                    index++;
                picked.Add(open[index]);
                open.RemoveAt(index);
            }
            return picked;
        }
    }
}

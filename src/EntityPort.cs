using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A place on the map that a vehicle serves with orders (the wharf and its ship). The ship's
/// object stands on the port's view, made from the content's "ship": its components by name with
/// their fields.
/// </summary>
public abstract class EntityPort : EntityBase
{
    /// <summary> One order of the port's board </summary>
    public class Request
    {
        public readonly QuestInfo Quest;

        public Request(QuestInfo _quest)
        {
            Quest = _quest;
        }

        public Request(JsonObject _data, Player _player) : this(new QuestInfo(_data))
        {
        }

        public bool IsComplete => Quest.state == QuestState.Complete;

        /// <summary> The goods asked for </summary>
        public List<Item> Items => Quest.Items;

        /// <summary> What the order gives besides experience </summary>
        public List<Item> Rewards => Quest.Rewards.FindAll(_r => _r.id != ItemDatabase.instance.experienceId);

        public int ExpReward
        {
            get
            {
                int exp = 0;
                foreach (var reward in Quest.Rewards)
                {
                    if (reward.id == ItemDatabase.instance.experienceId)
                        exp += (int) reward.Count;
                }
                return exp;
            }
        }

        public JsonObject Serialize() => Quest.Serialize();
    }

    [SerializeField] private JsonObject ship;

    /// <summary> The player's level from which the port works </summary>
    public abstract int Level { get; }

    /// <summary> A tap on the port or its vehicle; true when it was taken </summary>
    public abstract bool OnSelect(bool _isCurrent);

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        var view = base.ViewObjectInstantiate(_entity);
        if (view == null || ship == null)
            return view;
        var shipObject = new GameObject("Ship");
        shipObject.transform.SetParent(view.transform, false);
        foreach (var pair in ship)
        {
            var type = ContentFields.FindType(pair.Key);
            if (type != null)
                ContentFields.Apply(shipObject.GetComponent(type) ?? shipObject.AddComponent(type), pair.Value as JsonObject);
        }
        return view;
    }
}

using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary> The game's data tables that are not items or entities, filled from the content on first use </summary>
public static class DataManager
{
    private static TaskDatabase taskDatabase;

    /// <summary>
    /// The orders' generators and settings, from Content/tasks.json: {"settings": [{"category", formulas by
    /// field name, "currencies": [{"item", "price", "visibility"}]}], "tasks": [TaskData]}
    /// </summary>
    public static TaskDatabase tasks
    {
        get
        {
            if (taskDatabase == null)
            {
                taskDatabase = ScriptableObject.CreateInstance<TaskDatabase>();
                var content = Content.Read("tasks") ?? new JsonObject();
                foreach (JsonObject task in content.Get("tasks", new JsonArray()))
                    taskDatabase.entries.Add(TaskData.Create(task));
                foreach (JsonObject settings in content.Get("settings", new JsonArray()))
                    taskDatabase.Settings.Add(CreateSettings(settings));
            }
            return taskDatabase;
        }
    }

    private static TaskDatabase.CategorySettings CreateSettings(JsonObject _data)
    {
        var settings = new TaskDatabase.CategorySettings {Category = _data.Get("category", string.Empty).Cast(QuestType.Wharf)};
        // The formulas are named as the fields; those left out keep their defaults.
        foreach (var field in typeof(TaskDatabase.CategorySettings).GetFields())
        {
            if (field.FieldType == typeof(Expression) && _data.ContainsKey(field.Name))
                field.SetValue(settings, new Expression(_data.Get(field.Name, string.Empty)));
        }
        foreach (JsonObject currency in _data.Get("currencies", new JsonArray()))
        {
            settings.CurrencyRewards.Add(new TaskDatabase.CurrencyReward(ItemDatabase.instance[currency.Get("item", ItemDatabase.instance.basicCurrencyId)], currency.Get("price", "P * C"))
            {
                Visibility = currency.Get("visibility", string.Empty).Cast(QuestRewardVisibility.Normal)
            });
        }
        return settings;
    }
}

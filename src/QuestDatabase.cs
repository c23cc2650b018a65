using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary> A quest of the game's story; buildings and items may require it </summary>
public class QuestData
{
    public int id;
    public string name;
}

/// <summary> The game's quests, filled from Content/quests.json ({"quests": [{"id", "name"}]}) </summary>
public class QuestDatabase : ScriptableObject
{
    private static QuestDatabase instance;

    public static QuestDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateInstance<QuestDatabase>();
                foreach (JsonObject quest in (Content.Read("quests") ?? new JsonObject()).Get("quests", new JsonArray()))
                {
                    var data = new QuestData {id = quest.Get("id", 0), name = quest.Get("name", string.Empty)};
                    instance.byId[data.id] = data;
                }
            }
            return instance;
        }
    }

    private readonly Dictionary<int, QuestData> byId = new Dictionary<int, QuestData>();

    public QuestData this[int _id] => byId.GetOrDefault(_id, null);
}

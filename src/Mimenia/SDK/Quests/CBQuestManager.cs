namespace Mimenia.SDK.Quests
{
    /// <summary> The states of the player's quests, by quest name </summary>
    public class CBQuestManager : PlayerRecords
    {
        public new const string NameShort = "q";
        public new const string NameFull = "Quests";

        /// <summary> The values kept for a quest </summary>
        public enum State
        {
            None,
            Playing
        }

        /// <summary> Whether the quest has been started (and maybe finished) </summary>
        public bool IsPlayingOrComplete(QuestData _quest)
        {
            return _quest != null && Records.GetOrDefault(_quest.name, (long) State.None) >= (long) State.Playing;
        }
    }
}

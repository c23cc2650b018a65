using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// A part of the profile that keeps counters by name: progress, counts or states. It saves
    /// them as they are and loads them back.
    /// </summary>
    public abstract class PlayerRecords : PlayerStored
    {
        protected readonly Dictionary<string, long> Records = new Dictionary<string, long>();

        public override JsonObject Serialize()
        {
            var json = new JsonObject();
            foreach (var pair in Records)
                json[pair.Key] = pair.Value;
            return json;
        }

        public override void Deserialize([CanBeNull] JsonObject _data)
        {
            Records.Clear();
            if (_data == null)
                return;
            foreach (var pair in _data)
                Records[pair.Key] = pair.Value.Cast(0L);
        }
    }

    /// <summary> The achievements' progress </summary>
    public class AchievementManager : PlayerRecords
    {
        public new const string NameShort = "ach";
        public new const string NameFull = "Achievements";
    }

    /// <summary> The town's residents by kind </summary>
    public class Population : PlayerRecords
    {
        public new const string NameShort = "pop";
        public new const string NameFull = "Population";
    }

    /// <summary> The taps counted on the map's clickers </summary>
    public class ClickerSavedata : PlayerRecords
    {
        public new const string NameShort = "clk";
        public new const string NameFull = "Clickers";
    }
}

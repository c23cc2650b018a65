using System;

namespace Mimenia.SDK
{
    /// <summary> Raises the player's level when the experience reaches the next level's threshold </summary>
    public static class PlayerExperience
    {
        /// <summary> Raised after each level gained </summary>
        public static event Action LevelUpEvent;

        /// <summary> Levels up the player, once for each threshold of ItemDatabase.levels the experience has reached </summary>
        public static void Check(Player _player)
        {
            var levels = ItemDatabase.instance.levels;
            int experience = _player.Items.ItemCount(ItemDatabase.instance.experienceId);
            while (_player.level - 1 < levels.Count && experience >= levels[_player.level - 1])
            {
                _player.level++;
                LevelUpEvent.Execute();
            }
        }
    }
}

/*
 * Plays a freshly started game through taps and drags to check how areas unlock, either at once
 * for coins or on a timer that gems can cut short. It also checks that unlocks, timers, a moved
 * decoration, road pieces and a fence door survive a restart. Absolute values asserted, such as 10
 * experience after the first unlock, rely on the starting state of a new game.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AreaRoadTests : GameTest
    {
        private const int Coins = 1, Gems = 2, Experience = 3;

        private static Area Zone(int _index) => AreaManager.instance.AllAreas.Find(_a => _a.Index == _index);

        private static ComponentMapObjectData Statue(Player _player) => _player.Entities.GetEntityByID(40).GetData<ComponentMapObjectData>();

        /// <summary>
        /// Takes the first mode switcher in the scene; the index throws if the scene holds none.
        /// </summary>
        private static SwitchType Bridge() => UnityEngine.Object.FindObjectsOfType<EntityModeSwitcher>()[0].Mode;

        [Fact]
        public void TappingALockedAreaNextToAnOpenOnePaysUnlocksAndRewards()
        {
            var player = StartGame();
            int coins = player.Items.ItemCount(Coins);
            Assert.False(Statue(player).IsClickable);
            PlayerInput.Tap("statue");
            Assert.True(SoaringText.instance.IsOpened);
            EngineHost.Run(3f);

            PlayerInput.Tap("Area 1");

            Assert.True(Zone(1).Unlocked);
            // Area 1 costs 50 coins and grants 10 experience; the experience check is an absolute
            // value, not a difference.
            Assert.Equal(coins - 50, player.Items.ItemCount(Coins));
            Assert.Equal(10, player.Items.ItemCount(Experience));
            Assert.Equal(SwitchType.ON, Bridge());
            Assert.True(Statue(player).IsClickable);
            PlayerInput.Tap("statue");
            Assert.False(SoaringText.instance.IsOpened);
        }

        [Fact]
        public void AreaWithoutAnOpenNeighbourIsRefused()
        {
            var player = StartGame();
            int coins = player.Items.ItemCount(Coins);

            PlayerInput.Tap("Area 2");

            // Area 2 borders no unlocked area yet, so the tap is refused before any payment or
            // timer, and UnlockFinishTime stays 0.
            Assert.False(Zone(2).Unlocked);
            Assert.Equal(0, Zone(2).UnlockFinishTime);
            Assert.Equal(coins, player.Items.ItemCount(Coins));
        }

        [Fact]
        public void TimedAreaUnlocksWhenSpedUpWithGems()
        {
            var player = StartGame();
            PlayerInput.Tap("Area 1");
            int coins = player.Items.ItemCount(Coins), gems = player.Items.ItemCount(Gems), experience = player.Items.ItemCount(Experience);

            // With Area 1 open, the first tap on Area 2 pays 40 coins and only starts its timer;
            // the second tap, made while the timer runs, is the gem speed-up.
            PlayerInput.Tap("Area 2");
            Assert.False(Zone(2).Unlocked);
            Assert.True(Zone(2).UnlockFinishTime > Clocks.time);
            Assert.Equal(coins - 40, player.Items.ItemCount(Coins));

            PlayerInput.Tap("Area 2");

            Assert.True(Zone(2).Unlocked);
            // One gem for the speed-up, one gem in the reward
            Assert.Equal(gems, player.Items.ItemCount(Gems));
            Assert.Equal(experience + 15, player.Items.ItemCount(Experience));
        }

        [Fact]
        public void TimerThatRanOutWhileClosedUnlocksAndRewardsOnLoad()
        {
            var player = StartGame();
            PlayerInput.Tap("Area 1");
            PlayerInput.Tap("Area 2");
            int experience = player.Items.ItemCount(Experience);
            Quit();
            // The time passes while the game is closed.
            var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
            var areas = JsonObject.FromJson((string) slot["ar"]);
            foreach (JsonObject area in areas.Get<JsonArray>("a"))
            {
                if (area.Get("i", -1) == 2)
                    area["t"] = Clocks.time - 5;
            }
            slot["ar"] = areas.ToJson();
            PlayerPrefs.SetString("data_0", slot.ToJson());

            int unlocks = 0;
            // The handler is subscribed before StartGame because the overdue unlock fires while
            // loading. It is removed right after, since the static event would otherwise keep
            // counting in later tests.
            System.Action<Area> counter = _area => unlocks++;
            Area.OnZoneUnlock += counter;
            player = StartGame();
            Area.OnZoneUnlock -= counter;

            Assert.True(Zone(2).Unlocked);
            // One event and 15 experience show that the reward is paid on load; the later restart
            // shows that it is not paid twice.
            Assert.Equal(1, unlocks);
            Assert.Equal(experience + 15, player.Items.ItemCount(Experience));
            // The reward is granted once.
            player = Restart();
            Assert.True(Zone(2).Unlocked);
            Assert.Equal(experience + 15, player.Items.ItemCount(Experience));
        }

        [Fact]
        public void UnlockStateAndRunningTimerAreSaved()
        {
            var player = StartGame();
            PlayerInput.Tap("Area 1");
            PlayerInput.Tap("Area 2");
            long finish = Zone(2).UnlockFinishTime;

            player = Restart();

            Assert.True(Zone(1).Unlocked);
            Assert.False(Zone(2).Unlocked);
            Assert.Equal(finish, Zone(2).UnlockFinishTime);
            Assert.True(Statue(player).IsClickable);
            Assert.Equal(SwitchType.ON, Bridge());
            int experience = player.Items.ItemCount(Experience);
            // 32 seconds of frames pass the restored finish time, and the unlock with its 15
            // experience then comes without a tap.
            EngineHost.Run(32f);
            Assert.True(Zone(2).Unlocked);
            Assert.Equal(experience + 15, player.Items.ItemCount(Experience));
        }

        [Fact]
        public void DraggedDecorationKeepsItsPosition()
        {
            var player = StartGame();
            var bench = player.Entities.GetEntityByID(41);
            Vector3 start = bench.ViewObjectPosition;

            PlayerInput.Drag("bench Area 0");
            Vector3 moved = bench.ViewObjectPosition;
            Assert.NotEqual(start, moved);

            player = Restart();
            Assert.Equal(moved, player.Entities.GetEntityByID(41).ViewObjectPosition);
        }

        [Fact]
        public void RoadPieceIsPaidPerTileOnlyOnOpenLand()
        {
            var player = StartGame();
            int coins = player.Items.ItemCount(Coins);
            PlayerInput.Click("HighwayButton");

            PlayerInput.Drag("ShopWindow Area 1");
            Assert.Equal(coins, player.Items.ItemCount(Coins));
            Assert.Empty(TheRoad.Instance.Points);

            // On locked Area 1 the drag places nothing and costs nothing; on open Area 0 it places
            // 3 points at 5 coins per tile, 15 coins in all.
            PlayerInput.Drag("ShopWindow Area 0");
            Assert.Equal(3, TheRoad.Instance.Points.Count);
            Assert.Equal(coins - 3 * 5, player.Items.ItemCount(Coins));

            Restart();
            Assert.Equal(3, TheRoad.Instance.Points.Count);
        }

        [Fact]
        public void TappedFencePieceBecomesTheDoor()
        {
            StartGame();
            string fence = HouseFenceBuilder.Instance.Fences[0].FenceID.ToString();

            PlayerInput.Tap("Fence1.3");
            // The fence's serialized data maps its FenceID string to the door's piece index, with
            // -1 as the default when no door is stored; the second tap moves the door from 3 to 5.
            Assert.Equal(3, HouseFenceBuilder.Instance.Serialize().Get(fence, -1));
            PlayerInput.Tap("Fence1.5");
            Assert.Equal(5, HouseFenceBuilder.Instance.Serialize().Get(fence, -1));

            Restart();
            Assert.Equal(5, HouseFenceBuilder.Instance.Serialize().Get(fence, -1));
        }
    }
}

/*
 * Checks farms, fruit plants, a house and a bakery through taps, drags and engine frames. Crops
 * move through animator stages on a timer, a free seed is given when the last one is spent, plants
 * wither after their cycles, and queued jobs run one after another. Seed and crop counts are
 * absolute values and rely on the stock of a new game.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary> Farms, plants and houses, and the job queue they rest on </summary>
    public class FarmTests : GameTest
    {
        private const int Wheat = 10, Apple = 12;

        /// <summary>
        /// The cast throws if the named entity is of another type, so each name must match the type
        /// asked for.
        /// </summary>
        private static T Entity<T>(string _name) where T : EntityBase => (T) Player.Current.Entities.GetEntity(_name);

        /// <summary>
        /// Stage checks match the start of this string against state names such as grow_1, ready or
        /// IsDead, so they depend on it naming the animator's current state.
        /// </summary>
        private static string State(EntityBase _entity) => _entity.ViewGameObject.GetComponent<Animator>().ToString();

        private static void Plant(string _farm)
        {
            PlayerInput.Tap(_farm);
            PlayerInput.Drag("wheat " + _farm);
        }

        [Fact]
        public void SeedGrowsThroughItsStagesAndATapCollectsTheCrop()
        {
            var player = StartGame();
            var farm = Entity<EntityFarm>("farm_1");

            Plant("farm_1");

            // Planting spends one seed and leaves 2. The crop shows grow_2 after 5 seconds and is
            // ready after 13 in all, and the harvest adds 2 wheat, from 2 to 4.
            Assert.Equal(2, player.Items.ItemCount(Wheat));
            Assert.StartsWith("grow_1", State(farm));
            EngineHost.Run(5f);
            Assert.StartsWith("grow_2", State(farm));
            EngineHost.Run(8f);
            Assert.StartsWith("ready", State(farm));
            PlayerInput.Tap("farm_1");
            Assert.Equal(4, player.Items.ItemCount(Wheat));
            Assert.StartsWith("harvest", State(farm));
        }

        [Fact]
        public void TheLastSeedSpentIsGrantedFree()
        {
            var player = StartGame();
            // Removing 3 wheat leaves none, which is what IsAllSpent checks; the free seed then
            // shows on the seed icon with a count of 1.
            player.Items.RemoveItem(Wheat, 3, null, StatisticTag.None);
            Assert.True(EntityFarm.IsAllSpent(Wheat));
            // The seed's icon marks the free seed, and a tap on it shows its hint
            PlayerInput.Tap("farm_1");
            Assert.Contains(Object.FindObjectsOfType<DragItemPrefab>(), _i => _i.name == "wheat" && _i.GetComponentsInChildren<UnityEngine.UI.Text>().Any(_t => _t.text == "1"));
            PlayerInput.Tap("wheat");
            Assert.True(Scene.Gui.GetWindow<UIItemHint>().IsOpened);

            Plant("farm_1");

            Assert.True(Entity<EntityFarm>("farm_1").IsWorking());
            // The free seed is granted and planted in one step, so the stock is still 0 after
            // planting.
            Assert.Equal(0, player.Items.ItemCount(Wheat));
            // While the crop grows the seeds are not all spent: no second free seed.
            Assert.False(EntityFarm.IsAllSpent(Wheat));
            // For the same reason farm_2 cannot start a wheat crop: farm_1 holds the seed, so no
            // second free seed is given.
            Assert.False(Entity<EntityFarm>("farm_2").CanStart(Entity<EntityFarm>("farm_2").jobs.Settings.GetRecipe(Wheat)));
        }

        [Fact]
        public void IsLastSeedOnlyWhenNothingElseHoldsTheSeed()
        {
            var player = StartGame();
            player.Items.RemoveItem(Wheat, 2, null, StatisticTag.None);
            var seed = new Mimenia.SDK.Items.Item(Wheat, 1);

            // Removing 2 wheat leaves one, so a one-wheat item is the last seed. An apple is not,
            // adding a wheat makes two, and planting one leaves one while farm_1 holds the crop.
            Assert.True(EntityFarm.IsLastSeed(seed));
            Assert.False(EntityFarm.IsLastSeed(new Mimenia.SDK.Items.Item(Apple, 1)));
            player.Items.AddItem(Wheat, 1);
            Assert.False(EntityFarm.IsLastSeed(seed));
            Plant("farm_1");
            // One seed left, but the farm grows the same crop.
            Assert.False(EntityFarm.IsLastSeed(seed));
        }

        [Fact]
        public void FruitPlantBearsOneCycleALifeAndThenWithers()
        {
            var player = StartGame();
            var tree = Entity<EntityPlant>("apple_tree");
            // Each cycle takes 16 seconds and its tap collects 3 apples, so the totals read 3, 6
            // and 9; after the third cycle the tree is dead and drops nothing more.
            for (int cycle = 1; cycle <= 3; cycle++)
            {
                Assert.False(tree.IsDead);
                EngineHost.Run(16f);
                PlayerInput.Tap("apple_tree");
                Assert.Equal(3 * cycle, player.Items.ItemCount(Apple));
            }

            Assert.True(tree.IsDead);
            Assert.Contains("IsDead", State(tree));
            EngineHost.Run(16f);
            Assert.False(tree.GotDrop());
            // A withered plant is cleared with its tool.
            PlayerInput.Tap("apple_tree");
            PlayerInput.Drag("axe apple_tree");
            Assert.Null(player.Entities.GetEntity("apple_tree"));
        }

        [Fact]
        public void ClaimingTheHouseDropStartsTheNextCycle()
        {
            var player = StartGame();
            var house = Entity<EntityHouse>("house");
            int coins = player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
            Assert.True(house.IsWorking());

            // The house works from the start, is ready after 21 seconds, pays 10 coins on the tap
            // and starts its next cycle at once.
            EngineHost.Run(21f);
            Assert.True(house.IsReady());
            PlayerInput.Tap("house");

            Assert.Equal(coins + 10, player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
            Assert.True(house.IsWorking());
            Assert.False(house.IsReady());
        }

        [Fact]
        public void JobQueueRunsInTurnAndStopsWhenTheDropIsFull()
        {
            var player = StartGame();
            player.Items.AddItem(Wheat, 5);
            var bakery = Entity<EntityProducer>("bakery");
            var bread = bakery.jobs.Settings.RecipeList[0];

            // Two bread jobs are queued and only the first starts. After 5.5 seconds the first
            // waits as a full drop, which blocks a third job, and the tap collects 1 of item 20.
            Assert.True(bakery.StartJob(bread));
            Assert.True(bakery.StartJob(bread));
            Assert.False(bakery.IsIdle());
            Assert.False(bakery.jobs.GetJobs()[1].IsStarted);

            EngineHost.Run(5.5f);
            // The first is done and waits as a drop; the second runs from where the first ended.
            Assert.True(bakery.IsReady());
            Assert.True(bakery.jobs.GetCurrentJob().IsStarted);
            Assert.True(bakery.DropIsFull());
            Assert.False(bakery.CanStart(bread));

            PlayerInput.Tap("bakery");
            Assert.Equal(1, player.Items.ItemCount(20));
        }

        [Fact]
        public void AFarmComesBackMidGrowthAfterARestart()
        {
            StartGame();
            Plant("farm_1");
            // The ending time is saved and restored unchanged, and 13 more seconds after the
            // restart are enough for the crop to be ready, so the harvest gives 4 wheat.
            long end = Entity<EntityFarm>("farm_1").jobs.GetCurrentJob().endingTime;
            EngineHost.Run(5f);

            var player = Restart();

            var farm = Entity<EntityFarm>("farm_1");
            Assert.Equal(end, farm.jobs.GetCurrentJob().endingTime);
            Assert.StartsWith("grow_", State(farm));
            EngineHost.Run(13f);
            PlayerInput.Tap("farm_1");
            Assert.Equal(4, player.Items.ItemCount(Wheat));
        }
    }
}

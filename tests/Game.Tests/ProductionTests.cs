/*
 * Tests of production and clearing on the starting map. The helpers find items in the database by
 * name, find active scene objects by name, and cast an object's EntityView entity to the type a
 * test expects. A Tap opens an object's menu, and a Drag names an item and then one or more
 * comma-separated targets it passes over. The tests run the engine clock and check the current
 * player's item counts, job queues, charges, the payment dialog and objects that disappear.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProductionTests : GameTest
    {
        /// <summary>
        /// This throws if no item of that name exists, because First has no fallback.
        /// </summary>
        private static int Count(string _item) => Player.Current.Items.ItemCount(ItemDatabase.instance.entries.First(_d => _d.name == _item).id);

        private static GameObject Find(string _name) =>
            Object.FindObjectsOfType<Transform>().Where(_t => _t.gameObject.activeInHierarchy && _t.name == _name).Select(_t => _t.gameObject).FirstOrDefault();

        /// <summary>
        /// This throws if no active object has that name or it has no EntityView, and the cast
        /// fails on an entity of another type.
        /// </summary>
        private static T Entity<T>(string _name) where T : EntityBase => (T) Find(_name).GetComponent<EntityView>().Entity;

        private static bool DialogOpen => Scene.Gui.GetWindow<UIDialog>().IsOpened;

        [Fact]
        public void FactoryPaysTheRecipeQueuesItAndATapCollects()
        {
            StartGame();
            PlayerInput.Tap("bakery");
            Assert.Contains("bakery: bread", ScreenText.Show());

            // Dragging bread onto the bakery pays the recipe and starts the job, leaving 1 wheat.
            PlayerInput.Drag("bread bakery");
            Assert.Equal(1, Count("wheat"));
            Assert.True(Entity<EntityProducer>("bakery").IsWorking());

            EngineHost.Run(6f);
            PlayerInput.Tap("bakery");
            // After 6 seconds the job is done, and a tap collects one bread.
            Assert.Equal(1, Count("bread"));
        }

        [Fact]
        public void FactoryShortOfComponentsShowsThePaymentDialog()
        {
            StartGame();
            PlayerInput.Tap("bakery");
            PlayerInput.Drag("bread bakery");
            // The second order is one wheat short.
            PlayerInput.Drag("bread bakery");
            Assert.True(DialogOpen);
            Assert.Contains("wheat x1", ScreenText.Show());
            // Until payment, only the first job is queued.
            Assert.Single(Entity<EntityProducer>("bakery").jobs.GetJobs());

            PlayerInput.Click("Buy");
            // Buy pays for the missing wheat and queues the second job, and no wheat is left.
            Assert.Equal(2, Entity<EntityProducer>("bakery").jobs.GetJobs().Count);
            Assert.Equal(0, Count("wheat"));
        }

        [Fact]
        public void AnimalFedThenCollectedWithTheBasket()
        {
            StartGame();
            PlayerInput.Tap("chicken_yard");
            PlayerInput.Drag("wheat chicken_1");
            // Feeding one chicken takes one wheat, from 3 down to 2. The basket dragged over it
            // after 6 seconds collects an egg.
            Assert.Equal(2, Count("wheat"));
            EngineHost.Run(6f);
            PlayerInput.Drag("basket chicken_1");
            Assert.Equal(1, Count("egg"));
        }

        [Fact]
        public void EachAnimalIsFedOncePerDrag()
        {
            StartGame();
            PlayerInput.Tap("chicken_yard");
            // Held over the first animal, back over it, then over the second one
            PlayerInput.Drag("wheat chicken_1, chicken_1, chicken_2");
            // Two feedings happen in all, taking wheat from 3 to 1, because returning over
            // chicken_1 in the same drag does not count again.
            Assert.Equal(1, Count("wheat"));
            Assert.True(Entity<EntityProducer>("chicken_1").IsWorking());
            Assert.True(Entity<EntityProducer>("chicken_2").IsWorking());
        }

        [Fact]
        public void WalkingProducerUsesItsChargesThenIsFedForMore()
        {
            StartGame();
            var cow = Entity<EntityMovingProducer>("cow");
            // A new cow has charges: it produces on its own, one job after each collect.
            EngineHost.Run(6f);
            PlayerInput.Tap("cow");
            EngineHost.Run(6f);
            PlayerInput.Tap("cow");
            // Two 6-second cycles, each followed by a tap, give two milk and use up the cow's
            // charges, so it stops working.
            Assert.Equal(2, Count("milk"));
            Assert.Equal(0, cow.Charges);
            Assert.False(cow.IsWorking());

            PlayerInput.Tap("cow");
            PlayerInput.Drag("milk cow");
            // Feeding takes one wheat, from 3 down to 2.
            Assert.Equal(2, Count("wheat"));
            // Feeding fills the charges, and its own job takes one.
            Assert.Equal(cow.ChargesMax - 1, cow.Charges);
            EngineHost.Run(4f);
            PlayerInput.Tap("cow");
            Assert.Equal(3, Count("milk"));
            // Four seconds finish the job. After the collect the next job starts at once, because
            // charges remain.
            Assert.True(cow.IsWorking());
        }

        [Fact]
        public void PenAnimalSquashesAndPausesOnTap()
        {
            StartGame();
            var chicken = Find("chicken_1").GetComponentInChildren<YardUnit>();
            // Half a second lets the chicken start walking before the tap.
            EngineHost.Run(0.5f);
            PlayerInput.Tap("chicken_1");
            var position = chicken.transform.position;
            EngineHost.Step();
            // One step after the tap, the scaling node is squashed and the chicken stands still.
            Assert.NotEqual(Vector3.one, chicken.appearance.ScalingNode.localScale);
            Assert.Equal(position, chicken.transform.position);
            EngineHost.Run(2.5f);
            Assert.Equal(Vector3.one, chicken.appearance.ScalingNode.localScale);
            // 2.5 seconds later the squash is over and the chicken has moved again.
            Assert.NotEqual(position, chicken.transform.position);
            // It walks on, and looks it
            Assert.StartsWith("Walk", chicken.GetComponentInChildren<Animator>().ToString());
        }

        [Fact]
        public void MineIsRepairedForItsCostThenStartsItsRecipe()
        {
            StartGame();
            var mine = Entity<EntityMine>("mine");
            PlayerInput.Tap("mine");
            // The tap shows the repair cost, which includes 2 nails, and okButton accepts it.
            Assert.Contains("nails 2", ScreenText.Show());
            PlayerInput.Click("okButton");
            // The nails are short: the payment dialog sells them, and nothing is paid before Buy.
            Assert.True(DialogOpen);
            // Coins stay at 200 while the dialog is open.
            Assert.Equal(200, Count("coins"));
            PlayerInput.Click("Buy");
            // Their hard price (2 gems) buys the two nails; the coins of the repair are paid too.
            Assert.Equal(150, Count("coins"));
            // Coins go from 200 to 150, so the repair costs 50 coins. The bought nails are spent
            // at once.
            Assert.Equal(8, Count("gems"));
            Assert.Equal(0, Count("nails"));
            EngineHost.Run(4f);
            // The repair finishes within 4 seconds.
            Assert.True(mine.IsRepaired);

            PlayerInput.Tap("mine");
            PlayerInput.Click("okButton");
            // Starting the recipe costs 10 coins, from 150 to 140. Six seconds later a tap
            // collects 2 stone.
            Assert.Equal(140, Count("coins"));
            EngineHost.Run(6f);
            PlayerInput.Tap("mine");
            Assert.Equal(2, Count("stone"));
        }

        [Fact]
        public void ClearedObstacleGivesItsItemsScattersAndDisappears()
        {
            StartGame();
            PlayerInput.Tap("rock");
            PlayerInput.Drag("pickaxe rock");
            // Clearing pays 20 coins at once, from 200 to 220.
            Assert.Equal(220, Count("coins"));
            EngineHost.Run(3.5f);
            // After 3.5 seconds the rock is no longer an active object.
            Assert.Null(Find("rock"));
            // The scattered stone is its own object, collected with a tap.
            PlayerInput.Tap("stone");
            Assert.Equal(1, Count("stone"));
        }

        [Fact]
        public void ObstacleBelowTheThresholdResets()
        {
            StartGame();
            PlayerInput.Tap("stump");
            var part = Find("stump").GetComponent<ClearableObjectItem>();
            PlayerInput.Drag("pickaxe stump");
            Assert.Equal(ClearableObjectItem.ClearState.Uncleared, part.State);
            // A drag that passes over the stump only once stays below the threshold, so Life is
            // back at full and the stump stays uncleared.
            Assert.Equal(1f, part.Life);

            // Held over it for four frames
            PlayerInput.Drag("pickaxe stump, stump, stump, stump");
            Assert.Equal(ClearableObjectItem.ClearState.Cleared, part.State);
            // Clearing the stump pays 30 coins, from 200 to 230.
            Assert.Equal(230, Count("coins"));
        }

        [Fact]
        public void GarbageStartQueueIsPaidInOneBatch()
        {
            var player = StartGame();
            player.Items.RemoveItem(ItemDatabase.instance.entries.First(_d => _d.name == "axe").id, 1, null, Mimenia.SDK.Plugins.StatisticTag.DESTROY);
            PlayerInput.Tap("garbage_1");
            PlayerInput.Drag("axe garbage_1, garbage_2");
            // With the axe removed, the drag over both piles is short by two axes, and one dialog
            // asks to pay for both.
            Assert.Contains("axe x2", ScreenText.Show());

            PlayerInput.Click("Buy");
            EngineHost.Run(0.5f);
            Assert.Null(Find("garbage_1"));
            Assert.Null(Find("garbage_2"));
            // Half a second after Buy, both piles are gone and no axe is left.
            Assert.Equal(0, Count("axe"));
        }
    }
}

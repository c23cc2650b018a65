/*
 * Checks item stock and payments in a started game: what happens when coins, gems or storage space
 * run short, how shortages and Supply items are priced in gems, and how item effects can be held
 * back and played later in order.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary> Items, storage and every payment through Payment </summary>
    public class ItemsTests : GameTest
    {
        private static int Coins => ItemDatabase.instance.basicCurrencyId;
        private static int Gems => ItemDatabase.instance.bankCurrencyId;
        private const int Nails = 40;

        private static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

        [Fact]
        public void TooFewCoinsOpensTheCoinsBankPage()
        {
            var player = StartGame();
            // Leaves exactly 20 coins, fewer than the 50 that Area 1 costs, so the tap spends
            // nothing, the area found at that point stays locked and the bank opens on its coins
            // page.
            player.Items.RemoveItem(Coins, player.Items.ItemCount(Coins) - 20, null, StatisticTag.None);

            PlayerInput.Tap("Area 1");

            Assert.Equal(20, player.Items.ItemCount(Coins));
            Assert.False(AreaManager.FindArea(new Vector3(14, 0, 2)).Unlocked);
            Assert.True(Window<UIBank>().IsOpened);
            Assert.Equal(Coins, Window<UIBank>().Page.ItemId);
        }

        [Fact]
        public void TooFewGemsForTheShortageOpensTheGemsBank()
        {
            var player = StartGame();
            // Leaves one gem, which is not enough to buy the mine's missing goods, so nothing is
            // spent, the bank opens on gems and the mine gets no job.
            player.Items.RemoveItem(Gems, player.Items.ItemCount(Gems) - 1, null, StatisticTag.None);
            int coins = player.Items.ItemCount(Coins);
            PlayerInput.Tap("mine");
            PlayerInput.Click("okButton");

            PlayerInput.Click("Buy");

            Assert.Equal(coins, player.Items.ItemCount(Coins));
            Assert.Equal(1, player.Items.ItemCount(Gems));
            Assert.Equal(Gems, Window<UIBank>().Page.ItemId);
            Assert.False(player.Entities.GetEntity<EntityMine>().jobs.GotJob());
        }

        [Fact]
        public void PurchaseShortageAddsOnlyTheMissingGoods()
        {
            var player = StartGame();
            int gems = player.Items.ItemCount(Gems);
            bool accepted = false;
            player.Items.AddItem(Nails, 1);

            // With one nail held, a shortage of 4 buys only the 3 missing nails, at 3 gems or one
            // gem each, and calls the accept callback.
            Payment.PurchaseShortage(new Item(Nails, 4), StatisticTag.None, () => accepted = true, null, null, false);

            Assert.True(accepted);
            Assert.Equal(4, player.Items.ItemCount(Nails));
            Assert.Equal(gems - 3, player.Items.ItemCount(Gems));
        }

        [Fact]
        public void SupplyItemsCostAtLeastOneGemEach()
        {
            StartGame();
            // 5 nails are worth 25 coins (2 gems), but a Supply item costs at least its count.
            Assert.Equal(5, Payment.GetHardPrice(new Item(Nails, 5)));
            // A resource costs only its coins in gems: 5 wheat = 25 coins = 2 gems.
            Assert.Equal(2, Payment.GetHardPrice(new Item(10, 5)));
        }

        [Fact]
        public void FullStorageRefusesItemsAndOffersTheExtension()
        {
            var player = StartGame();
            var items = player.Items;
            // Fills storage exactly to capacity with wheat. Coins still fit, so the currency takes
            // no storage space, and a refused wheat add with ExpandStorage opens the storage
            // window without changing the stock.
            items.AddItem(10, items.Capacity - items.StorageUsed);
            int wheat = items.ItemCount(10);

            Assert.False(items.CanAddItem(10, 1));
            Assert.True(items.CanAddItem(Coins, 1000));
            Assert.False(items.AddItem(10, 1, null, StatisticTag.None, ProcessMethod.ExpandStorage));
            Assert.Equal(wheat, items.ItemCount(10));
            Assert.True(Window<UIStorage>().IsOpened);

            // The extension costs nails, which are short: they are bought for gems.
            PlayerInput.Click("extendButton");
            PlayerInput.Click("Buy");

            Assert.True(items.CanAddItem(10, 1));
        }

        [Fact]
        public void DelayedEffectsArePlayedOnExecute()
        {
            var player = StartGame();
            var played = new List<PlayerItems.OnItemUpdateStack>();
            System.Action<PlayerItems.OnItemUpdateStack> listen = played.Add;
            PlayerItems.OnItemEffect += listen;
            // The static handler is removed in finally, so a failing assertion cannot leave it
            // attached for later tests.
            try
            {
                player.Items.EffectDelayBegin();
                player.Items.AddItem(10, 2);
                player.Items.RemoveItem(Coins, 5, null, StatisticTag.None);
                var delay = player.Items.EffectDelayEnd();

                // Between EffectDelayBegin and EffectDelayEnd no effect is played; the two changes
                // are kept in the returned stack and played on execute in the order made, the
                // removal as a count of -5.
                Assert.Empty(played);
                Assert.Equal(2, delay.Stack.Count);

                player.Items.EffectDelayExecute(delay);

                Assert.Equal(new[] {10, Coins}, played.ConvertAll(_e => _e.Id));
                Assert.Equal(-5, played[1].Count);
            }
            finally
            {
                PlayerItems.OnItemEffect -= listen;
            }
        }
    }
}

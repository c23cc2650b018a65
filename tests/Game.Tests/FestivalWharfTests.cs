/*
 * Checks the festival market and the wharf through taps, clicks and engine frames. The festival
 * tests cover buying an offer, selling goods for a reward paid after a wait, speeding that wait up
 * for gems, the price and wait formulas, and the timed restock. The wharf tests cover orders, ship
 * trips and the cooldown. Several tests restart the game to show that bought offers, pending
 * rewards, orders and arrival times are restored.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FestivalWharfTests : GameTest
    {
        private static FestivalManager Festival => FestivalManager.Instance;
        private static int Coins(Player _player) => _player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
        /// <summary>
        /// First throws if no item has that name, so every name used here must exist in the item
        /// database.
        /// </summary>
        private static Item Goods(string _name, int _count) => new Item(ItemDatabase.instance.entries.First(_i => _i.name == _name), _count);

        [Fact]
        public void FestivalSellsBuysAndPaysAfterTheWaitAcrossARestart()
        {
            var player = StartGame();
            PlayerInput.Tap("festival");
            Assert.True(GUIManager.Instance.GetWindow<UIFestival>().IsOpened);
            var first = Festival.Items[0];
            int coins = Coins(player), count = player.Items.ItemCount(first.id);

            // Clicking the first goods button buys the first offer: the coins drop by its buy
            // price and the stock grows by the offer's count.
            PlayerInput.Click("goods/1/button");
            Assert.True(first.IsBought);
            Assert.Equal(coins - Festival.GetBuyPrice(first).Count, Coins(player));
            Assert.Equal(count + first.Count, player.Items.ItemCount(first.id));

            coins = Coins(player);
            count = player.Items.ItemCount(first.id);
            // The sale is capped at GetMaxBuyCount for the item, and the price is read before
            // selling because it is the reward expected later. Selecting the item in storage and
            // then pressing sell makes the festival unavailable until the reward is paid.
            var sold = new Item(first.id, Mathf.Min(count, Festival.GetMaxBuyCount(first.Data)));
            int price = (int) Festival.GetSellPrice(sold).Count;
            PlayerInput.Click("storage/" + first.Data.name + "/button");
            PlayerInput.Click("UIFestival/sell");
            Assert.Equal(count - sold.Count, player.Items.ItemCount(first.id));
            Assert.False(Festival.IsAvailable);

            // After the restart the pending reward equals that price, and a tap before the wait
            // has passed pays nothing. At 2 seconds past GetWaitTime the tap pays the reward and
            // clears the pending state.
            player = Restart();
            Assert.True(Festival.Items[0].IsBought);
            Assert.Equal(price, Festival.RewardCount);
            PlayerInput.Tap("festival");
            Assert.Equal(coins, Coins(player));

            EngineHost.Run(Festival.GetWaitTime(new List<Item> {sold}) + 2);
            PlayerInput.Tap("festival");
            Assert.Equal(coins + price, Coins(player));
            Assert.False(Festival.IsPendingReward);
        }

        [Fact]
        public void FestivalSaleIsSpedUpForGems()
        {
            var player = StartGame();
            int gemsId = ItemDatabase.instance.bankCurrencyId;
            // This leaves SpeedPrice - 1 gems, since count - (count - SpeedPrice + 1) = SpeedPrice
            // - 1, one short of the speed-up. The one gem added later makes exactly SpeedPrice,
            // and the speed-up spends all of it.
            player.Items.RemoveItem(gemsId, player.Items.ItemCount(gemsId) - Festival.SpeedPrice + 1, null, Mimenia.SDK.Plugins.StatisticTag.None);
            PlayerInput.Tap("festival");
            PlayerInput.Click("storage/wheat/button");
            PlayerInput.Click("UIFestival/sell");

            // Too few gems: the gems page opens and the sale waits on
            PlayerInput.Click("UIFestival/speedUp");
            Assert.Equal(gemsId, GUIManager.Instance.GetWindow<UIBank>().Page.ItemId);
            // The refused speed-up leaves the sale waiting, so the festival stays unavailable.
            Assert.False(Festival.IsAvailable);

            player.Items.AddItem(gemsId, 1);
            PlayerInput.Click("UIFestival/speedUp");
            Assert.Equal(0, player.Items.ItemCount(gemsId));
            Assert.True(Festival.IsAvailable);
            Assert.True(Festival.IsPendingReward);
        }

        [Fact]
        public void BuyAndSellPricesUseTheirCoefficients()
        {
            StartGame();
            // wheat costs 5: 5 * 5 * 1.1 = 27.5 and 5 * 5 * 0.9 = 22.5, rounded to even
            Assert.Equal(28, (int) Festival.GetBuyPrice(Goods("wheat", 5)).Count);
            Assert.Equal(22, (int) Festival.GetSellPrice(Goods("wheat", 5)).Count);
            // a tool (axe, 40) at 5 and 4 times its price
            Assert.Equal(200, (int) Festival.GetBuyPrice(Goods("axe", 1)).Count);
            Assert.Equal(160, (int) Festival.GetSellPrice(Goods("axe", 1)).Count);
            // The sell price is paid in the basic currency even for a tool.
            Assert.Equal(ItemDatabase.instance.basicCurrencyId, Festival.GetSellPrice(Goods("axe", 1)).id);
        }

        [Fact]
        public void WaitTimeComesFromTheSellPriceAndTheLevel()
        {
            var player = StartGame();
            var goods = new List<Item> {Goods("wheat", 5), Goods("apple", 2)};
            // 22 + 22 coins: round(44 / 1.1) at level 1, round(44 / 1.5) at level 5
            Assert.Equal(40, Festival.GetWaitTime(goods));
            player.level = 5;
            Assert.Equal(29, Festival.GetWaitTime(goods));
            // An empty list gives 1 rather than 0.
            Assert.Equal(1, Festival.GetWaitTime(new List<Item>()));
        }

        [Fact]
        public void MarketRestocksWhenItsHourComes()
        {
            var player = StartGame();
            Festival.Buy(Festival.Items[0]);
            // Two seconds of frames alone do not restock, so the bought flag stays set.
            EngineHost.Run(2);
            Assert.True(Festival.Items[0].IsBought);

            // The last save was a day ago, so the next restock hour has come since
            player.LastSaveUpdated = player.LastSaveUpdated.AddDays(-1);
            EngineHost.Run(2);

            // After the restock every offer is unbought again, and the first offer is drawn from
            // the Offers category.
            Assert.False(Festival.Items.Exists(_i => _i.IsBought));
            Assert.Equal(ItemCategory.Offers, Festival.Items[0].Category);
        }

        [Fact]
        public void WharfOrdersPayTheirRewardsAndTheShipCanBeSpedUp()
        {
            var player = StartGame();
            var wharf = player.Entities.GetEntity<EntityWharf>();
            // A view made again keeps one reward handler and one return handler
            wharf.ViewObjectCreate();
            EngineHost.Run(5);
            Assert.True(wharf.IsTask);
            PlayerInput.Tap("wharf");
            Assert.True(GUIManager.Instance.GetWindow<UIWharf>().IsOpened);
            Assert.Equal(3, wharf.Requests.Length);
            Assert.All(wharf.Requests, _r => Assert.Equal(1, _r.Quest.Task.id));

            int coins = Coins(player);
            // The requested goods are granted directly, so all three orders can be filled by their
            // buttons.
            foreach (var request in wharf.Requests)
                player.Items.AddItems(request.Items, null, Mimenia.SDK.Plugins.StatisticTag.QUEST, ProcessMethod.NoCheck);
            long reward = wharf.Requests.Sum(_r => _r.Rewards.Where(_i => _i.id == ItemDatabase.instance.basicCurrencyId).Sum(_i => _i.Count));
            for (int i = 1; i <= 3; i++)
                PlayerInput.Click("orders/order" + i + "/button");
            Assert.True(wharf.IsAllCompleted());
            // The coin gain equals the summed coin rewards exactly, which would not hold if the
            // view made a second time had added another reward handler.
            Assert.Equal(coins + reward, Coins(player));

            // The ship sails out after its cooldown and is not tappable while away
            EngineHost.Run(wharf.SecondsTillArrival + 2);
            // Past SecondsTillArrival the ship is away: it is no task and is unavailable, and a
            // tap on it opens no window. SpeedUp then brings it back within 6 seconds with new,
            // unfilled orders.
            Assert.False(wharf.IsTask);
            Assert.False(wharf.Ship.available);
            GUIManager.Instance.CloseAllWindows();
            PlayerInput.Tap("Ship");
            Assert.False(GUIManager.Instance.GetWindow<UIWharf>().IsOpened);

            Assert.True(wharf.SpeedUp());
            EngineHost.Run(6);
            Assert.True(wharf.IsTask);
            Assert.False(wharf.IsAllCompleted());
            PlayerInput.Tap("Ship");
            Assert.True(GUIManager.Instance.GetWindow<UIWharf>().IsOpened);
        }

        [Fact]
        public void WharfCooldownGrowsWithTheSendCount()
        {
            var player = StartGame();
            var wharf = player.Entities.GetEntity<EntityWharf>();
            EngineHost.Run(5);
            // min(20 + C * 10, 120)
            var secondsAway = new List<int>();
            // Each time away is read up to 2 seconds after departure, hence the ranges. Send count
            // 1 gives 20 + 10 = 30 and count 2 gives 40. With SendCount at 2, CooldownIn is 40; at
            // 20 the formula gives 220, capped at 120.
            for (int i = 0; i < 2; i++)
            {
                EngineHost.Run(wharf.SecondsTillArrival + 2);
                Assert.False(wharf.IsTask);
                secondsAway.Add(wharf.SecondsTillArrival);
                wharf.SpeedUp();
                EngineHost.Run(6);
            }
            Assert.InRange(secondsAway[0], 28, 30);
            Assert.InRange(secondsAway[1], 38, 40);
            Assert.Equal(2, wharf.SendCount);
            Assert.Equal(40, wharf.CooldownIn);
            wharf.SendCount = 20;
            Assert.Equal(120, wharf.CooldownOut);
        }

        [Fact]
        public void WharfOrdersAndShipAreSaved()
        {
            var player = StartGame();
            var wharf = player.Entities.GetEntity<EntityWharf>();
            EngineHost.Run(5);
            var request = wharf.Requests[0];
            player.Items.AddItems(request.Items, null, Mimenia.SDK.Plugins.StatisticTag.QUEST, ProcessMethod.NoCheck);
            wharf.Fill(request);
            // Orders are compared by their serialized JSON, so the restored orders must match
            // field for field, including the filled first one.
            var saved = wharf.Requests.Select(_r => _r.Serialize().ToJson()).ToList();
            long arrival = wharf.NextArriveTime;

            player = Restart();
            wharf = player.Entities.GetEntity<EntityWharf>();

            Assert.Equal(saved, wharf.Requests.Select(_r => _r.Serialize().ToJson()).ToList());
            Assert.True(wharf.Requests[0].IsComplete);
            Assert.False(wharf.Requests[1].IsComplete);
            Assert.True(wharf.IsTask);
            // The arrival time is saved as an absolute value and comes back unchanged.
            Assert.Equal(arrival, wharf.NextArriveTime);
        }
    }
}

using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using Mimenia.SDK.VIPBonus;
using Start;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary> The daily bonus, the subscription with its VIP boosters, and the bank's purchases </summary>
    public class StoreTests : GameTest
    {
        private static int Coins(Player _player) => _player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
        private static int Gems(Player _player) => _player.Items.ItemCount(ItemDatabase.instance.bankCurrencyId);
        private static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

        /// <summary> Tap the subscription building and press its buy button </summary>
        private static void Subscribe(Player _player)
        {
            _player.Items.AddItem(ItemDatabase.instance.experienceId, 10);
            PlayerInput.Tap("subscription");
            EngineHost.Step();
            Assert.True(Window<UISubscribe>().IsOpened);
            PlayerInput.Click("UISubscribe/subscribeButton");
            EngineHost.Step();
        }

        [Fact]
        public void DailyBonusShowsTheDaysAndClosingCollectsOncePerDay()
        {
            var player = StartGame();
            int coins = Coins(player);

            PlayerInput.Tap("daily_bonus");
            EngineHost.Run(3f);
            var window = Window<UIDailyBonus>();
            Assert.True(window.IsOpened);
            var texts = string.Join("|", System.Array.ConvertAll(window.GetComponentsInChildren<UnityEngine.UI.Text>(), _t => _t.text));
            Assert.Contains("Day 3", texts);
            Assert.Contains("Today", texts);

            PlayerInput.Click("UIDailyBonus/closeButton");
            EngineHost.Run(1f);
            Assert.Equal(coins + 50, Coins(player));

            PlayerInput.Tap("daily_bonus");
            EngineHost.Run(3f);
            PlayerInput.Click("UIDailyBonus/closeButton");
            EngineHost.Run(1f);
            Assert.Equal(coins + 50, Coins(player));

            // The next game day the farm loads with the next day's bonus waiting over the building
            Quit();
            var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
            slot["last"] = Clocks.DateTimeNow.AddDays(-1).ToBinary().ToString();
            PlayerPrefs.SetString("data_0", slot.ToJson());
            player = StartGame();
            Assert.False(Window<UIDialog>().IsOpened);
            Assert.False(player.Entities.GetEntity<EntityDaily>().IsCollected);
            Assert.Contains(Object.FindObjectsOfType<BubbleGroup>(), _g => _g.name == "coin" && _g.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DailyBonusMovesFromTheIntroListToTheDefaultList()
        {
            var player = StartGame();
            var daily = player.Entities.GetEntity<EntityDaily>();
            for (int day = 0; day < 3; day++)
            {
                daily.DoCollect();
                daily.SkipToNextDay();
            }
            Assert.Equal(0, daily.BonusPosition);
            Assert.False(daily.IsCollected);
            // The default list's first day: 20+10*L coins
            int coins = Coins(player);
            daily.DoCollect();
            Assert.Equal(coins + 30, Coins(player));
        }

        [Fact]
        public void ForcedHiddenDailyBuildingLeavesTheMapAndStaysHidden()
        {
            var player = StartGame();
            var daily = player.Entities.GetEntity<EntityDaily>();
            daily.IsForcedHidden = true;
            Assert.Null(daily.ViewGameObject);

            player = Restart();

            daily = player.Entities.GetEntity<EntityDaily>();
            Assert.True(daily.IsForcedHidden);
            Assert.Null(daily.ViewGameObject);
            daily.IsForcedHidden = false;
            Assert.NotNull(daily.ViewGameObject);
        }

        [Fact]
        public void SubscriptionBelowItsLevelShowsTheLevelHint()
        {
            StartGame();
            PlayerInput.Tap("subscription");
            EngineHost.Step();
            Assert.False(Window<UISubscribe>().IsOpened);
            Assert.True(Window<SoaringText>().IsOpened);
            Assert.Equal("Level 2!", Window<SoaringText>().GetComponentInChildren<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void UnpaidSubscriptionGrantsNothing()
        {
            var player = StartGame();
            int gems = Gems(player);
            Subscribe(player);
            Assert.Equal(gems, Gems(player));
            Assert.Equal(0, VIP.BoosterGetLevel(VIP.BoosterType.Subscribtion));
        }

        [Fact]
        public void PaidSubscriptionTurnsOnItsBonusesAndExpires()
        {
            StandInStore.Paid = true;
            var player = StartGame();
            int gems = Gems(player);
            Subscribe(player);

            Assert.Equal(1, VIP.BoosterGetLevel(VIP.BoosterType.Subscribtion));
            Assert.Equal(gems + 20, Gems(player));
            var refill = VIP.GetBonusInfo<BonusItem>(VIP.BoosterType.Subscribtion);
            Assert.True(refill.IsActive);
            Assert.True(VIP.GetBonusInfo<BonusAbility>(VIP.BoosterType.Subscribtion).IsActive);
            // Refilled to 5+L seeds
            int seeds = player.Items.ItemCount(refill.Item.id);
            Assert.Equal(refill.MaxCount, seeds);
            Assert.True(VIP.GetLeftTime(VIP.BoosterType.Subscribtion) > 0);
            // A subscriber's building opens the daily bonus; closing it collects the subscriber's gift.
            PlayerInput.Click("UISubscribe/closeButton");
            PlayerInput.Tap("subscription");
            EngineHost.Run(3f);
            Assert.True(Window<UIDailyBonus>().IsOpened);
            PlayerInput.Click("UIDailyBonus/closeButton");
            EngineHost.Step();
            Assert.Equal(gems + 23, Gems(player));

            PlayerInput.Tap("farm_1");
            EngineHost.Step();
            PlayerInput.Drag(refill.Item.name + " farm_1");
            Assert.True(player.Entities.GetEntity<EntityFarm>().jobs.GetCurrentJob() != null);
            Assert.Equal(seeds, player.Items.ItemCount(refill.Item.id));

            // The store does not renew: at the end of the period the booster drops its bonuses.
            StandInStore.Paid = false;
            EngineHost.Run(StandInStore.SubscriptionPeriod + 2f);
            Assert.Equal(0, VIP.BoosterGetLevel(VIP.BoosterType.Subscribtion));
            Assert.False(refill.IsActive);
        }

        [Fact]
        public void BoosterLevelAndTimerSurviveSaveAndLoad()
        {
            StandInStore.Paid = true;
            var player = StartGame();
            Subscribe(player);
            var refill = VIP.GetBonusInfo<BonusItem>(VIP.BoosterType.Subscribtion);
            player.Items.RemoveItem(refill.Item.id, 3, null, Mimenia.SDK.Plugins.StatisticTag.None);

            // The farm is left for 30 s: two seeds come back while away (at -30 s and -10 s), the next 10 s after the start.
            Quit();
            var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
            var data = JsonObject.FromJson(slot.Get("pd", string.Empty));
            foreach (JsonObject bonus in data.Get<JsonObject>("bstr").Get<JsonArray>("bd"))
                bonus["d"] = new JsonObject {{"t", Clocks.time - 30}};
            slot["pd"] = data.ToJson();
            PlayerPrefs.SetString("data_0", slot.ToJson());
            player = StartGame();
            EngineHost.Step();

            Assert.Equal(1, VIP.BoosterGetLevel(VIP.BoosterType.Subscribtion));
            Assert.InRange(VIP.GetLeftTime(VIP.BoosterType.Subscribtion), 1, (long) StandInStore.SubscriptionPeriod);
            refill = VIP.GetBonusInfo<BonusItem>(VIP.BoosterType.Subscribtion);
            Assert.True(refill.IsActive);
            Assert.Equal(refill.MaxCount - 1, player.Items.ItemCount(refill.Item.id));
            EngineHost.Run(11f);
            Assert.Equal(refill.MaxCount, player.Items.ItemCount(refill.Item.id));
        }

        [Fact]
        public void EachProfileLoadRaisesTheSavedBoosterAsOftenAsTheFirst()
        {
            StandInStore.Paid = true;
            Subscribe(StartGame());
            int raised = 0;
            VIP.OnVIPBoosterActiveChanged += (_type, _isActive, _isStoreLoad) => raised += _isStoreLoad ? 1 : 0;

            // Each load asks the store again, and the store's answer raises the saved booster.
            var player = Restart();
            int once = raised;
            Assert.NotEqual(0, once);
            // A start after the asset of the run before is disabled, then a load again in the session (as after Fix or a cloud load)
            player = Restart();
            player.Load();
            EngineHost.Run(1f);
            Assert.Equal(3 * once, raised);
        }

        [Fact]
        public void PaidBankBundleGrantsItsContentsAndRegistersThePurchase()
        {
            StandInStore.Paid = true;
            var player = StartGame();
            int gems = Gems(player);

            // The gems page lists the gem packs alone, each with its own buy button
            UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, Mimenia.SDK.Plugins.StatisticTag.None);
            Assert.Equal(new[] {"gems_small"}, Window<UIBank>().Page.Bundles.Select(_b => _b._tag));
            PlayerInput.Click("UIBank/bundles/gems_small/button");
            EngineHost.Run(1f);

            // 40+10*L gems
            Assert.Equal(gems + 50, Gems(player));
            // The purchase is recorded and validated (the server stand-in answers "not valid").
            WaitFor(() => player.LifeTimeValue.isCheating);
            Assert.Equal(1, player.LifeTimeValue.GetBuyCount("gems_small"));

            // The record and the refusal are saved; a refused purchase does not make a paying player.
            player = Restart();
            Assert.Equal(1, player.LifeTimeValue.GetBuyCount("gems_small"));
            Assert.True(player.LifeTimeValue.isCheating);
            Assert.False(player.LifeTimeValue.isPaying);
        }
    }
}

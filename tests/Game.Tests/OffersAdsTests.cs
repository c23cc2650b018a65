/*
 * Tests of special offers and rewarded videos, all driven by the engine clock. WaitForOffer runs
 * the game in 6-second rounds and closes any pop-ups until SpecialOffers.Offer is set. The offer
 * tests then check the offer's tag, window, price, unpaid purchase, expiry and cooldown, including
 * across restarts and while the game is closed. The ad tests check the video button of the payment
 * dialog, how the video pool empties and refills, and the false callback when a show comes before
 * the next video has loaded.
 */
using System;
using System.Reflection;
using GoogleMobileAds.Api;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary> The special offers and the rewarded videos </summary>
    public class OffersAdsTests : GameTest
    {
        private static int Count(Player _player, int _id) => _player.Items.ItemCount(_id);
        /// <summary>
        /// Gets the window from the GUIManager singleton instead of through Scene.Gui.
        /// </summary>
        private static T Window<T>() where T : WindowBase => GUIManager.Instance.GetWindow<T>();

        /// <summary> Runs the game, closing the windows that pop up (daily bonus, vote), until the offer's delay has passed </summary>
        private static void WaitForOffer()
        {
            // The loop runs at most six rounds of 6 seconds, 36 seconds in all, and stops as soon
            // as an offer exists.
            for (int i = 0; i < 6 && SpecialOffers.Offer == null; i++)
            {
                EngineHost.Run(6f);
                // Windows are closed only while no offer exists, so the offer's own window stays
                // open once it appears.
                if (SpecialOffers.Offer == null)
                    GUIManager.Instance.CloseAllWindows(false);
            }
            Assert.NotNull(SpecialOffers.Offer);
        }

        [Fact]
        public void LevelUpBringsATimedOfferThatIsRefusedUnpaidEndsAndCoolsDown()
        {
            var player = StartGame();
            // Tapping Area 1 brings the player to level 2, which starts the offer's delay.
            PlayerInput.Tap("Area 1");
            Assert.Equal(2, player.level);
            WaitForOffer();
            Assert.Equal("offer_coins", SpecialOffers.Offer._tag);
            // The HUD button shows a countdown under three minutes in the form <0m:ss>, with
            // minutes 00 to 02.
            Assert.Matches(@"<0[0-2]:\d\d> GUI/HUD/OfferButton/Button", ScreenText.Show());

            // Windows are closed first, so the click reaches the HUD offer button.
            GUIManager.Instance.CloseAllWindows(false);
            PlayerInput.Click("OfferButton/Button");
            Assert.True(Window<UISuperOfferInterface>().IsOpened);
            var screen = ScreenText.Show();
            // The window shows the price and the 1000 coins the offer grants.
            Assert.Contains("0.99 $", screen);
            Assert.Contains("1000", screen);
            int coins = Count(player, ItemDatabase.instance.basicCurrencyId);
            PlayerInput.Click("buyNowButton");
            EngineHost.Run(1f);
            // The purchase is not paid: one second later the coin count is unchanged and the offer
            // remains.
            Assert.Equal(coins, Count(player, ItemDatabase.instance.basicCurrencyId));
            Assert.Equal("offer_coins", SpecialOffers.Offer?._tag);

            Restart();
            Assert.Equal("offer_coins", SpecialOffers.Offer?._tag);
            long end = SpecialOffers.Timeout;
            // This runs one second past Timeout. For example, with end 1000 and a clock of 700, it
            // runs 301 seconds.
            EngineHost.Run(end - Clocks.time + 1);
            Assert.Null(SpecialOffers.Offer);
            // Once the offer has ended, Timeout moves 60 seconds past the old end.
            Assert.Equal(end + 60, SpecialOffers.Timeout);
            Assert.DoesNotContain("OfferButton", ScreenText.Show());
        }

        [Theory]
        [InlineData(2000, 0, "offer_gems")]
        [InlineData(2000, 100, "offer_vip")]
        public void PlayersWealthChoosesTheOfferPool(int _coins, int _gems, string _offer)
        {
            var player = StartGame();
            // Against the norms at level 2 (400 coins, about 12 gems), the start holds 200 coins and 10 gems.
            player.Items.AddItem(ItemDatabase.instance.basicCurrencyId, _coins);
            player.Items.AddItem(ItemDatabase.instance.bankCurrencyId, _gems);
            // Ten experience points give the level up that starts the offer's delay.
            player.Items.AddItem(ItemDatabase.instance.experienceId, 10);
            WaitForOffer();
            Assert.Equal(_offer, SpecialOffers.Offer._tag);
            Assert.True(Window<UISuperOfferInterface>().IsOpened);
        }

        [Fact]
        public void OfferThatExpiredWhileClosedTurnsIntoItsCooldown()
        {
            var player = StartGame();
            player.Items.AddItem(ItemDatabase.instance.experienceId, 10);
            WaitForOffer();
            long end = SpecialOffers.Timeout;
            Quit();
            // The game stays closed past the offer's end.
            typeof(Clocks).GetField("startTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.Now.AddSeconds(200));

            // On this start the expired offer becomes its cooldown, with the same result as
            // expiring while running: no offer, and Timeout at the old end plus 60.
            StartGame();

            Assert.Null(SpecialOffers.Offer);
            Assert.Equal(end + 60, SpecialOffers.Timeout);
            Assert.DoesNotContain("OfferButton", ScreenText.Show());
        }

        [Fact]
        public void PaymentDialogsVideoButtonPlaysAnAdAndGrantsOneUnit()
        {
            var player = StartGame();
            EngineHost.Run(6f);
            // Six seconds let the pop-ups open so they can all be closed before the taps.
            GUIManager.Instance.CloseAllWindows(false);
            PlayerInput.Tap("bakery");
            PlayerInput.Drag("bread bakery");
            // After the first drag item 10 counts 1. The second drag is short of components and
            // opens the payment dialog.
            Assert.Equal(1, Count(player, 10));
            PlayerInput.Drag("bread bakery");
            Assert.True(Window<UIDialog>().IsOpened);
            // ShownCount is read before the click, so the assert can demand exactly one more shown
            // ad.
            int shown = RewardBasedVideoAd.Instance.ShownCount;

            PlayerInput.Click("UIDialogVideoButton(Clone)/Button");
            // One step delivers the ad's result: one more unit of item 10, and the dialog closes.
            EngineHost.Step();

            Assert.Equal(shown + 1, RewardBasedVideoAd.Instance.ShownCount);
            Assert.Equal(2, Count(player, 10));
            Assert.False(Window<UIDialog>().IsOpened);
        }

        [Fact]
        public void VideoPoolRunsOutAndRefillsAfterItsCooldown()
        {
            StartGame();
            EngineHost.Run(6f);
            int rewarded = 0;
            // The pool at level 1 holds 2 videos (2+L/5).
            for (int i = 0; i < 2; i++)
            {
                Assert.True(AdsMimenia.RewardVideoReady());
                AdsMimenia.ShowRewardVideo(_ok => rewarded += _ok ? 1 : 0, "test");
                // Each show gets 6 seconds to finish and report before the next readiness check.
                EngineHost.Run(6f);
            }
            Assert.Equal(2, rewarded);
            // After two shows the pool is empty. Running 30 seconds later refills it.
            Assert.False(AdsMimenia.RewardVideoReady());

            EngineHost.Run(30f);
            Assert.True(AdsMimenia.RewardVideoReady());
        }

        [Fact]
        public void AShowBeforeTheNextVideoHasLoadedTellsItsCallerOfTheFailure()
        {
            StartGame();
            EngineHost.Run(6f);
            // This first show, with no callback, uses the loaded video, so the next one is not
            // loaded yet.
            AdsMimenia.ShowRewardVideo(null, "test");
            bool? shown = null;

            AdsMimenia.ShowRewardVideo(_ok => shown = _ok, "test");
            EngineHost.Step();

            // One step is enough for the second show to report false. A callback that was never
            // called would leave shown null.
            Assert.False(shown);
        }
    }
}

/*
 * Tests of the promotion banners and the friends quests. ClearPromoStatics resets the static promo
 * state through reflection on non-public members. It runs in the constructor, in Dispose and
 * before each simulated new run, so no run inherits a loaded config, install states, quest stage,
 * login, installed apps or table. StartAtPromoLevel gives a new player the experience that
 * triggers loading the promo table. The tests then tap banners, add apps to
 * NativeDevice.InstalledApps and check opened links, gem rewards, quest stages and the install
 * states kept across restarts.
 */
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PromoTests : GameTest, System.IDisposable
    {
        public PromoTests()
        {
            ClearPromoStatics();
        }

        void System.IDisposable.Dispose()
        {
            ClearPromoStatics();
            // The statics are cleared before the remaining Dispose runs.
            Dispose();
        }

        /// <summary> What a new run of the game starts without </summary>
        private static void ClearPromoStatics()
        {
            var flags = BindingFlags.Static | BindingFlags.NonPublic;
            // IsInitialized is a property, so it is reset through its setter.
            typeof(BannerRouter).GetProperty("IsInitialized").SetValue(null, false);
            typeof(BannerRouter).GetField("isConfigLoading", flags).SetValue(null, false);
            ((System.Collections.IDictionary) typeof(BannerRouter).GetField("installState", flags).GetValue(null)).Clear();
            typeof(UISuperFriendly).GetField("questStage", flags).SetValue(null, 0f);
            Facebook.Unity.FB.LogOut();
            SocialManager.player = null;
            NativeDevice.InstalledApps.Clear();
            // One test sets Table itself, after clearing, to serve its own table.
            Servers.PromoServer.Table = null;
        }

        /// <summary> A new player reaches level 5; the promo table and its pictures load </summary>
        private Player StartAtPromoLevel()
        {
            var player = StartGame();
            player.Items.AddItem(ItemDatabase.instance.experienceId, ItemDatabase.instance.levels[3]);
            // Ten seconds let the table and pictures load, which IsInitialized confirms.
            PromoScene.Wait(10f);
            Assert.True(BannerRouter.IsInitialized);
            // Windows opened by the level up are closed before the test's own input.
            Scene.Gui.CloseAllWindows();
            return player;
        }

        private static int Gems => Player.Current.Items.ItemCount(ItemDatabase.instance.bankCurrencyId);

        [Fact]
        public void TappedIconOpensItsLinkAndTheInstallPaysTheReward()
        {
            StartAtPromoLevel();
            PromoScene.Wait(16f);
            var icon = Scene.Hud.Find("BannerRouterButton").gameObject;
            Assert.True(icon.activeInHierarchy);
            // The icon's bundle is read from BannerButton's private myFile, so the test can mark
            // that app as installed.
            string bundle = ((LoadedFile) typeof(BannerButton).GetField("myFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icon.GetComponent<BannerRouterButton>())).GetValue(FileParam.BUNDLE);
            NativeDevice.InstalledApps.Add(bundle);
            int gems = Gems;

            PlayerInput.Tap("BannerRouterButton");
            PromoScene.Wait(1f);

            Assert.EndsWith("id=" + bundle, EngineHost.LastOpenedUrl);
            Assert.True(BannerRouter.IsRewardRecieved(bundle));
            // The tap opens a link ending in id= and the bundle. Because the app is installed, 5
            // gems are paid within a second.
            Assert.Equal(gems + 5, Gems);
            PlayerInput.Click("collect");
            // Collecting the reward opens the friends window.
            Assert.True(Scene.Gui.GetWindow<UISuperFriendly>().IsOpened);
        }

        [Fact]
        public void FriendsQuestsPayForLoginAndGroupAndWaitForFriends()
        {
            StartAtPromoLevel();
            Scene.Gui.OpenWindow<UISuperFriendly>();
            int gems = Gems;

            PlayerInput.Click("UISuperFriendly/quest1/button");
            Assert.True(SocialManager.facebookLoggedIn);
            // The first click logged in, and this second click claims the login reward.
            PlayerInput.Click("UISuperFriendly/quest1/button");
            // The reward dialog waits for the window to close; collecting opens it again.
            PlayerInput.Click("UISuperFriendly/CloseButton");
            EngineHost.Step();
            PlayerInput.Click("collect");
            Assert.Equal(gems + 5, Gems);
            Assert.Equal(1, UISuperFriendly.QuestStage);

            PlayerInput.Click("UISuperFriendly/quest2/button");
            // The group quest opens the group link.
            Assert.Equal(SocialManager.groupURL, EngineHost.LastOpenedUrl);
            // Back from the group's page the quest offers its reward
            Assert.Contains("Take the reward", ScreenText.Show());
            PlayerInput.Click("UISuperFriendly/quest2/button");
            PlayerInput.Click("UISuperFriendly/CloseButton");
            EngineHost.Step();
            PlayerInput.Click("collect");
            Assert.Equal(2, UISuperFriendly.QuestStage);

            PlayerInput.Click("UISuperFriendly/quest3/button");
            Assert.Equal(2, UISuperFriendly.QuestStage);
            // The third quest waits for friends: the stage stays 2 and the window closes.
            Assert.False(Scene.Gui.GetWindow<UISuperFriendly>().IsOpened);
        }

        [Fact]
        public void PickLeavesOutRewardedGamesAndInstallStatesAreSaved()
        {
            StartAtPromoLevel();
            // The other pictures follow the first ones.
            PromoScene.Wait(15f);
            NativeDevice.InstalledApps.Add("com.mimenia.fishing");
            // The banner is found by its id and clicked with the fishing app installed, which
            // marks its reward.
            BannerRouter.ClickBanner(BannerRouter.FindBanner("0d06e23e6cb886a702f3ad9ef2e1778c"));
            PromoScene.Wait(1f);
            Assert.True(BannerRouter.IsRewardRecieved("com.mimenia.fishing"));

            for (int i = 0; i < 30; i++)
                Assert.NotEqual("com.mimenia.fishing", BannerRouter.GetRandomBanner().GetValue(FileParam.BUNDLE));

            Quit();
            // Statics are cleared as at a fresh launch, so the install states can only come back
            // from the save.
            ClearPromoStatics();
            StartGame();
            PromoScene.Wait(5f);
            Assert.True(BannerRouter.IsRewardRecieved("com.mimenia.fishing"));
            // The zoo game was never installed, so it stays unrewarded.
            Assert.False(BannerRouter.IsRewardRecieved("com.mimenia.zoo"));
        }

        [Fact]
        public void NewTableDropsTheGamesItNoLongerLists()
        {
            StartAtPromoLevel();
            PromoScene.Wait(15f);
            Quit();
            // The game starts again on the next day, and the table lists one game only.
            var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
            // Moving last back one day makes this start fall on a new day.
            slot["last"] = System.DateTime.Now.AddDays(-1).ToBinary().ToString();
            PlayerPrefs.SetString("data_0", slot.ToJson());
            ClearPromoStatics();
            // A tab-separated table with a header row and one game row.
            Servers.PromoServer.Table = "NAME\tBUNDLE\tBANNER\tICON\tPERC\nZoo Twist\tcom.mimenia.zoo\t737f5d3c9828f77f0f39c6d86f34ccac\td60ffee6a32a8b96684fa6e6c1bb0bbe\t30\n";
            StartGame();
            PromoScene.Wait(5f);

            Assert.True(BannerRouter.IsInitialized);
            for (int i = 0; i < 20; i++)
                Assert.Equal("Zoo Twist", BannerRouter.GetRandomIcon().Name);
            // The saved twist entry no longer mentions the dropped fishing game.
            Assert.DoesNotContain("Fishing", PlayerPrefs.GetString("twist"));
        }
    }
}

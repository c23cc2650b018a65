/*
 * Tests of the player profile. They cover saving and loading across Restart, or Quit then
 * StartGame; the PlayerPrefs save slots data_0 and data_1; recovery from a broken or unreadable
 * newest slot; the game day that begins at 05:00; counting spent gems; the cloud profile; and news
 * of new buildings. Several tests edit the JSON saved in data_0 between Quit and StartGame to fake
 * a broken save or an older last save time.
 */
using System;
using Firebase.Functions;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : GameTest
    {
        [Fact]
        public void SavedProfileLoadsOnTheNextStart()
        {
            var player = StartGame();
            Assert.True(player.IsNewProfile);
            player.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 7);
            // Coins and capacity are read after the changes, so the values from before the restart
            // are compared with those after it.
            int coins = player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId);
            player.Items.ExtendStorage();
            int capacity = player.Items.Capacity;
            player.level = 3;

            player = Restart();

            Assert.False(player.IsNewProfile);
            Assert.Equal(3, player.level);
            Assert.Equal(coins, player.Items.ItemCount(ItemDatabase.instance.basicCurrencyId));
            Assert.Equal(capacity, player.Items.Capacity);
        }

        [Fact]
        public void AutosaveWritesTheNewestSlot()
        {
            StartGame();
            Assert.False(PlayerPrefs.HasKey("data_0"));
            // The first autosave comes within 181 seconds of start and writes data_0.
            EngineHost.Run(181f);
            Assert.True(PlayerPrefs.HasKey("data_0"));
        }

        [Fact]
        public void BrokenNewestSlotFallsBackToTheNextOne()
        {
            var player = StartGame();
            player.level = 4;
            // The second start keeps the save in data_1 too.
            Restart();
            Quit();
            // With data_0 corrupted, loading falls back to data_1, which still holds level 4.
            PlayerPrefs.SetString("data_0", "{broken");

            player = StartGame();

            Assert.True(player.Loaded);
            Assert.Equal(4, player.level);
        }

        [Fact]
        public void FailedLoadShowsTheErrorDialogAndFixLoadsTheBackup()
        {
            var player = StartGame();
            player.level = 2;
            player = Restart();
            player.level = 5;
            // At this point data_0 holds level 5 and the older slot holds level 2, which the fix
            // must load.
            Quit();
            // The newest slot holds items that can't be read.
            var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
            // The JSON stays valid, but its items entry is replaced with one the item reader can't
            // read, so loading stops in the Failed phase and shows the dialog.
            slot["it"] = "{\"i\":[5]}";
            PlayerPrefs.SetString("data_0", slot.ToJson());

            player = StartGame();

            Assert.Equal(Player.LoadPhase.Failed, player.LoadingPhase);
            Assert.True(Scene.Gui.GetWindow<UIDialog>().IsOpened);
            PlayerInput.Click("fix");
            // The fix's load gets 20 frames to finish.
            for (int i = 0; i < 20; i++)
                EngineHost.Step();
            Assert.True(player.Loaded);
            Assert.Equal(2, player.level);
        }

        [Fact]
        public void DayChangesAtFiveInTheMorning()
        {
            var player = StartGame();
            DateTime now = Clocks.DateTimeNow;
            // This is the start of the current game day: 05:00 today, or 05:00 yesterday (midnight
            // minus 19 hours) when it is before five. At 03:00 it gives 05:00 of the day before.
            DateTime dayStart = now.Date.AddHours(now.Hour >= 5 ? 5 : -19);

            player.LastSaveUpdated = dayStart.AddMinutes(1);
            Assert.False(player.IsDateChangedNow);
            // One minute after the day start counts as the same day, and one minute before it
            // counts as the previous day.
            player.LastSaveUpdated = dayStart.AddMinutes(-1);
            Assert.True(player.IsDateChangedNow);

            // A save from the game day before is daily; one from three days before is not.
            foreach (var (daysBack, daily) in new[] {(1, true), (3, false)})
            {
                Quit();
                var slot = JsonObject.FromJson(PlayerPrefs.GetString("data_0"));
                // last holds the save time as DateTime.ToBinary text.
                slot["last"] = Clocks.DateTimeNow.AddDays(-daysBack).ToBinary().ToString();
                PlayerPrefs.SetString("data_0", slot.ToJson());
                player = StartGame();
                Assert.True(player.IsDateChanged);
                // Both saves are from an earlier day, but only the one from a day back keeps
                // IsDaily.
                Assert.Equal(daily, player.IsDaily);
            }
        }

        [Fact]
        public void GemsSpentAreCountedAndSaved()
        {
            var player = StartGame();
            // The three removed gems are recorded under the key gem, and they survive the restart.
            player.Items.RemoveItem(ItemDatabase.instance.bankCurrencyId, 3, null, Mimenia.SDK.Plugins.StatisticTag.None);

            player = Restart();

            Assert.Equal(3, player.LifeTimeValue.Serialize().Get("gem", 0));
        }

        [Fact]
        public void CloudProfileIsUploadedAndLoadedBack()
        {
            var player = StartGame();
            SocialManager.FacebookLogin(null);
            player.level = 3;
            // The first load after the login uploads the profile.
            player = Restart();
            Player.CloudInfo info = null;
            // The callback receives the cloud copy's info within half a second.
            player.CheckUploadedProfile(_info => info = _info);
            EngineHost.Run(0.5f);
            Assert.Equal(3, info.Level);

            player.level = 1;
            // The level is changed locally, then the cloud copy is loaded by the social id, which
            // brings level 3 back.
            player.Load(SocialManager.id);
            EngineHost.Run(1f);
            Assert.True(player.Loaded);
            Assert.Equal(3, player.level);
        }

        [Fact]
        public void LevelUpPutsNewBuildingsOnTheNews()
        {
            var player = StartGame();
            int id = EntityDatabase.GetNews(2).NewEntities[0].id;
            Assert.False(player.IsNewBuilding(id));
            // Adding levels[1] experience takes the player to at least level 2, which puts that
            // building on the news.
            player.Items.AddItem(ItemDatabase.instance.experienceId, ItemDatabase.instance.levels[1]);
            Assert.True(player.level >= 2);
            Assert.True(player.IsNewBuilding(id));
        }
    }
}

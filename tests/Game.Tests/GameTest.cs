using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary> Each test runs the game from the start, with its own empty PlayerPrefs folder </summary>
    public abstract class GameTest : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            EngineHost.Reset();
            Clocks.Reset();
            EngineHost.DataFolder = folder;
            ClearStatics();
        }

        /// <summary> What a new run of the game starts without: the profiles read before, the stores' answers </summary>
        private static void ClearStatics()
        {
            var flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            ((IDictionary) typeof(ServerDataTransfer).GetField("cache", flags).GetValue(null)).Clear();
            ((IDictionary) typeof(Player).GetField("param", flags).GetValue(null)).Clear();
            UnityEngine.Purchasing.StandInStore.Reset();
            Mimenia.SDK.IAP.SpecialOffers.Offer = null;
            Mimenia.SDK.IAP.SpecialOffers.Timeout = -1;
            Mimenia.SDK.SocialPlatforms.SocialManager.player = null;
            Facebook.Unity.FB.LogOut();
            // The subscription buildings of the runs before
            typeof(VIP).GetField(nameof(VIP.OnVIPBoosterActiveChanged), flags).SetValue(null, null);
            Array.Clear((Array) typeof(VIP).GetField("boosterLevels", flags).GetValue(null));
            Array.Clear((Array) typeof(VIP).GetField("boosterTimers", flags).GetValue(null));
            // The windows of the runs before
            foreach (var name in new[] {"OnRecipeDragStart", "OnRecipeeDragEnd"})
                typeof(UIEventManager).GetField(name, flags).SetValue(null, null);
        }

        /// <summary> Runs frames until the condition holds (at most five seconds), for answers that come from other threads </summary>
        protected static void WaitFor(Func<bool> _condition)
        {
            for (int i = 0; i < 5000 && !_condition(); i++)
            {
                System.Threading.Thread.Sleep(1);
                EngineHost.Step();
            }
        }

        /// <summary> Starts the game as the start program does </summary>
        protected Player StartGame()
        {
            // The subscription asset of the run before ends with it, as Unity disables it at quit.
            if (VIP.Instance != null)
                UnityEngine.Object.DestroyImmediate(VIP.Instance);
            return Scene.Build();
        }

        /// <summary> Quits the game, as the player does, and clears the scene </summary>
        protected void Quit()
        {
            EngineHost.SendApplicationQuit();
            EngineHost.Reset();
            Clocks.Reset();
        }

        /// <summary> Quits the game and starts it again on the same PlayerPrefs </summary>
        protected Player Restart()
        {
            Quit();
            return StartGame();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}

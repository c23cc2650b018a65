using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Mimenia.SDK.Networking;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using Xunit;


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
            Firebase.Functions.FirebaseFunctions.ReceiptsValid = false;
            Mimenia.SDK.IAP.SpecialOffers.Offer = null;
            Mimenia.SDK.IAP.SpecialOffers.Timeout = -1;
        }

        /// <summary> Starts the game as the start program does </summary>
        protected Player StartGame()
        {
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

/*
 * Runs the game from text: once the scene is built, each line of standard input is split into a
 * command and its argument, run, then followed by one engine frame. A failing command prints its
 * message after "! " and the loop goes on; "quit" or the end of input sends the application quit
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Starts the game: builds the scene, then reads the player's touches and the screen from the
    /// standard input, one line each (tap, click, drag, wait, show, quit).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Scene.Build();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line is split in two at most, so "drag Seed Field, Barn" gives the command
                // "drag" and the argument "Seed Field, Barn"; a blank line gives no words.
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string arg = words.Length > 1 ? words[1] : string.Empty;
                try
                {
                    if (!Run(words[0], arg))
                        return;
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                // One frame runs after every command, failed or not, so its effects show before
                // the next line is read.
                EngineHost.Step();
            }
            Run("quit", string.Empty);
        }

        /// <summary> Runs one command; false after quit </summary>
        public static bool Run(string _command, string _arg)
        {
            switch (_command)
            {
                case "tap":
                    PlayerInput.Tap(_arg);
                    break;
                case "click":
                    PlayerInput.Click(_arg);
                    break;
                case "drag":
                    PlayerInput.Drag(_arg);
                    break;
                case "wait":
                    // The invariant culture reads "1.5" with a dot whatever the system's locale.
                    Mimenia.SDK.BannerRouter.PromoScene.Wait(float.Parse(_arg, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Console.Write(ScreenText.Show());
                    break;
                case "quit":
                    EngineHost.SendApplicationQuit();
                    return false;
                default:
                    Console.WriteLine("! unknown command: " + _command);
                    break;
            }
            return true;
        }
    }
}

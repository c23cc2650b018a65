/*
 * Tests of the interface built on GameTest. Every test except the pooling one calls StartGame
 * first. The tests then drive the scene with PlayerInput clicks and taps, advance it with
 * EngineHost.Step or Run, and check windows, transforms or logged output. They cover the language
 * window, taps passing through bubbles, bubble scaling and screen bounding, a pressed button,
 * pooled prop despawning, the wait before an additive scene loads, the platform filter and a
 * sample window.
 */
using System.Linq;
using System.Reflection;
using Mimenia.SDK.GUI;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LanguageUiTests : GameTest
    {
        [Fact]
        public void LanguageWindowListsTheLanguagesAndSwitchesTextsAndFonts()
        {
            StartGame();
            // The reference is taken before the two clicks that reach the language button, and its
            // Options are read after them.
            var select = Scene.Gui.GetWindow<UILanguageSelect>();
            PlayerInput.Click("SettingsButton");
            PlayerInput.Click("UISettingsInterface/LanguageButton");

            var buttons = select.Options.GetComponentsInChildren<UILanguageSelectButton>();
            // Options must list exactly these two labels, in this order, each written in its own
            // language.
            Assert.Equal(new[] {"English", "Русский"}, buttons.Select(_b => _b.Text.text));
            // The Cyrillic label uses the Cyrillic font and the English one keeps the base font,
            // so the buttons differ in font as well as text.
            Assert.Equal("Main_Cyrillic", buttons[1].Text.font.name);
            Assert.Equal("Main", buttons[0].Text.font.name);
            // Buttons are clicked by their visible label, so this selects the second option.
            PlayerInput.Click("Русский");

            // No Step is run after the click: the current language and the texts already on screen
            // change at once, including the settings title and the language button.
            Assert.Equal(LanguageCode.ru, Language.CurrentLanguage);
            Assert.Equal("Настройки", Scene.Gui.GetWindow<UISettingsInterface>().Title.text);
            Assert.Equal("Русский", Scene.Gui.GetWindow<UISettingsInterface>().LanguageButton.Text.text);
        }

        [Fact]
        public void TapOnABubblePassesToItsObject()
        {
            StartGame();
            // The tap lands on the bubble named coin_bubble, yet it opens the daily bonus window,
            // which belongs to the bubble's object.
            PlayerInput.Tap("coin_bubble");
            Assert.True(Scene.Gui.GetWindow<UIDailyBonus>().IsOpened);
        }

        [Fact]
        public void BubblesScaleWithTheZoom()
        {
            StartGame();
            // The transform is read again after each Step, because scaling is applied while a
            // frame runs.
            var group = Object.FindObjectsOfType<BubbleGroup>().First(_g => _g.name == "coin").transform;
            GameCamera.instance.zoom = 0.5f;
            EngineHost.Step();
            // The test pins the pair of zoom 0.5 and scale 1.5 on every axis and does not show the
            // formula.
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), group.localScale);
            // A mirrored object mirrors its bubble without resizing it
            group.parent.localScale = new Vector3(-2f, 1f, 1f);
            EngineHost.Step();
            // The parent's x of -2 flips only the sign of the bubble's x scale, and the magnitude
            // stays 1.5, so the parent's factor of 2 is cancelled.
            Assert.Equal(new Vector3(-1.5f, 1.5f, 1.5f), group.localScale);
        }

        [Fact]
        public void BoundedBubbleOfAnObjectOffScreenStaysOnScreen()
        {
            StartGame();
            var owner = new GameObject("far");
            owner.transform.position = new Vector3(5000f, -300f, 0f);
            var bubble = new GameObject("bubble");
            // Passing false keeps the local position at zero, so before the component acts the
            // bubble sits on its owner, far off screen.
            bubble.transform.SetParent(owner.transform, false);
            bubble.AddComponent<BubbleBounded>();
            EngineHost.Step();
            // After one Step, BubbleBounded must have moved the bubble inside the screen
            // rectangle, from 0 to width and from 0 to height inclusive.
            Assert.InRange(bubble.transform.position.x, 0f, Screen.width);
            Assert.InRange(bubble.transform.position.y, 0f, Screen.height);
        }

        [Fact]
        public void PressedButtonScales()
        {
            StartGame();
            var button = Scene.Hud.Find("SettingsButton");
            PlayerInput.Click("SettingsButton");
            // After half a second of running, the button is held at its pressed scale of 1.1.
            EngineHost.Run(0.5f);
            Assert.Equal(new Vector3(1.1f, 1.1f, 1.1f), button.localScale);
        }

        [Fact]
        public void PooledPropRunsItsDespawnHandlerOnceAndGoesBack()
        {
            var prefab = new GameObject("prop");
            // The prefab is kept inactive, so only the pool's spawns act in the scene.
            prefab.SetActive(false);
            prefab.AddComponent<SpawnableProp>();
            // The props pool must already exist, because no StartGame runs in this test.
            var pool = PoolManager.Pools["props"];
            pool.CreatePrefabPool(new PrefabPool(prefab.transform));
            var prop = pool.Spawn("prop").GetComponent<SpawnableProp>();
            int calls = 0;
            prop.onDespawn = () => calls++;
            prop.Despawn();
            Assert.False(prop.gameObject.activeSelf);
            // After despawning, the prop is deactivated, and the next spawn returns the same
            // instance instead of a new one.
            Assert.Same(prop, pool.Spawn("prop").GetComponent<SpawnableProp>());
            prop.Despawn();
            // The handler ran on the first despawn only, and this second despawn of the reused
            // instance leaves calls at 1.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AdditiveSceneLoadsAfterItsWait()
        {
            var log = new System.IO.StringWriter();
            var console = System.Console.Out;
            // Console output is redirected to a buffer so the scene load line can be read.
            System.Console.SetOut(log);
            try
            {
                StartGame();
                // Right after start the additive scene must not be loaded yet, and one second of
                // running covers its wait.
                Assert.DoesNotContain("Scene loaded", log.ToString());
                EngineHost.Run(1f);
            }
            finally
            {
                // Console is restored in finally, so a failing assert does not leave it redirected
                // for later tests.
                System.Console.SetOut(console);
            }
            Assert.Contains("Scene loaded: main_additive (Additive)", log.ToString());
        }

        [Fact]
        public void PlatformFilterRemovesObjectsOfOtherPlatforms()
        {
            StartGame();
            // The platforms field is private, so it is set through reflection.
            var field = typeof(Plugin).GetField("platforms", BindingFlags.Instance | BindingFlags.NonPublic);
            var other = new GameObject("other");
            // Each object stays inactive while its field is set, so the Plugin sees the value when
            // it is activated.
            other.SetActive(false);
            field.SetValue(other.AddComponent<Plugin>(), Mimenia.SDK.Config.PlatformTypes.iOS);
            var ours = new GameObject("ours");
            ours.SetActive(false);
            field.SetValue(ours.AddComponent<Plugin>(), Mimenia.SDK.Config.PlatformTypes.Android | Mimenia.SDK.Config.PlatformTypes.iOS);
            other.SetActive(true);
            ours.SetActive(true);
            EngineHost.Step();
            // Unity's == reports a destroyed object as null. The running platform is one the first
            // object does not list and the second does, so only the first is destroyed.
            Assert.True(other == null);
            Assert.False(ours == null);
        }

        [Fact]
        public void SampleWindowOpensAndCloses()
        {
            StartGame();
            // OpenWindow returns the instance, which is checked again after the close click.
            var window = Scene.Gui.OpenWindow<SampleWindow>();
            Assert.True(window.IsOpened);
            PlayerInput.Click("SampleWindow/closeButton");
            Assert.False(window.IsOpened);
        }
    }
}

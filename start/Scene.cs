using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Builds in code what Unity would load from the game's scene: the camera, the GUI with its
    /// windows and HUD, the managers and the player. The tests build it the same way.
    /// </summary>
    public static class Scene
    {
        public static GUIManager Gui { get; private set; }

        /// <summary> The HUD: the buttons and counters that stay on screen </summary>
        public static Transform Hud { get; private set; }

        /// <summary> Builds the scene and runs frames until the profile has loaded </summary>
        public static Player Build()
        {
            EngineHost.AutoWire = true;
            Servers.ProfileServer.Register();
            Servers.PromoServer.Register();
            // The sample device: the promo games that it installs when their store page opens
            NativeDevice.InstallOnOpen.UnionWith(new[] {"com.mimenia.fishing", "com.mimenia.zoo"});
            var scene = Content.Read("scene");

            new GameObject("Camera").AddComponent<GameCamera>();
            new GameObject("SceneAddLoader").AddComponent<SceneAddLoader>();

            var gui = new GameObject("GUI");
            gui.SetActive(false);
            gui.AddComponent<Canvas>();
            foreach (var type in typeof(Player).Assembly.GetTypes())
            {
                if (!typeof(WindowBase).IsAssignableFrom(type) || type.IsAbstract)
                    continue;
                var window = new GameObject(type.Name);
                window.transform.SetParent(gui.transform, false);
                window.SetActive(false);
                window.AddComponent(type);
                if (scene.ContainsKey(type.Name))
                    ContentFields.Apply(window.GetComponent(type), scene.Get<JsonObject>(type.Name));
            }
            LinkDialogParts(gui.GetComponentInChildren<UIDialog>(true));
            // The language list's row prefab: its text in the game's main font, as the asset has it
            var rowPrefab = (GameObject) typeof(GUIList).GetField("Prefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gui.GetComponentInChildren<UILanguageSelect>(true).Options);
            rowPrefab.SetActive(false);
            rowPrefab.AddComponent<UILanguageSelectButton>().Text.font = LanguageFontSwapperSettings.GetFont("Main");
            Gui = gui.AddComponent<GUIManager>();
            gui.SetActive(true);
            BuildHud(gui.transform);

            var store = new GameObject("Store");
            Mimenia.SDK.IAP.StoreContent.Create(store);
            Mimenia.SDK.IAP.OfferContent.Create(store);
            Mimenia.SDK.Plugins.AdsContent.Create(new GameObject("Ads"));
            FestivalContent.Create();

            var player = new GameObject("Player").AddComponent<Player>();
            // The player prefab's settings, set before its first frame
            ContentFields.Apply(player.LifeTimeValue, scene.Get<JsonObject>("PlayerValue"));
            Mimenia.SDK.BannerRouter.PromoScene.Create(Hud);
            for (int i = 0; i < 100 && player.LoadingPhase != Player.LoadPhase.Success && player.LoadingPhase != Player.LoadPhase.Failed; i++)
                EngineHost.Step();
            // The load's last frames: the backups move on
            EngineHost.Run(0.5f);
            return player;
        }

        /// <summary> The counters of coins, gems and experience, the offer button and the settings button </summary>
        private static void BuildHud(Transform _gui)
        {
            Hud = new GameObject("HUD").transform;
            Hud.SetParent(_gui, false);
            foreach (var id in new[] {ItemDatabase.instance.basicCurrencyId, ItemDatabase.instance.bankCurrencyId, ItemDatabase.instance.experienceId})
            {
                var counter = new GameObject(ItemDatabase.instance[id].name);
                counter.SetActive(false);
                counter.transform.SetParent(Hud, false);
                counter.AddComponent<UIItemCountSlider>().ItemId = id;
                counter.SetActive(true);
            }
            new GameObject("OfferButton").AddComponent<UISpecialOfferButton>().transform.SetParent(Hud, false);
            var settings = new GameObject("SettingsButton").AddComponent<UnityEngine.UI.Button>();
            settings.transform.SetParent(Hud, false);
            settings.onClick.AddListener(() => Gui.OpenWindow<UISettingsInterface>());
            // The road pieces' shop buttons
            foreach (var entity in EntityDatabase.instance.GetByBehaviour<EntityRoadBuilder>())
            {
                var shop = new GameObject(entity.name + "Button").AddComponent<UnityEngine.UI.Button>();
                shop.transform.SetParent(Hud, false);
                var data = (EntityData) entity;
                shop.onClick.AddListener(() => ShopWindow.Show(data));
            }
            // The HUD's buttons are images that scale when pressed
            foreach (var button in Hud.GetComponentsInChildren<UnityEngine.UI.Button>(true))
                button.gameObject.AddComponent<UnityEngine.UI.Image>().gameObject.AddComponent<EnhancedButton>();
        }

        /// <summary> The dialog's prefabs: a part for each kind of its data </summary>
        private static void LinkDialogParts(UIDialog _dialog)
        {
            // Prefabs are assets: they wake up only in their copies.
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            prefabs.SetParent(_dialog.transform, false);
            var label = Prefab<UIDialogLabel>(prefabs);
            var button = Prefab<UIDialogButton>(prefabs);
            var links = new List<UIDialog.TypeLink>
            {
                new UIDialog.TypeLink(typeof(UIDialog.Label), label),
                new UIDialog.TypeLink(typeof(UIDialog.ItemList), label),
                new UIDialog.TypeLink(typeof(UIDialog.ItemListBuy), label),
                new UIDialog.TypeLink(typeof(UIDialog.VideoButton), Prefab<UIDialogVideoButton>(prefabs))
            };
            foreach (var type in new[] {typeof(UIDialog.ButtonBlue), typeof(UIDialog.ButtonDefault), typeof(UIDialog.ButtonRed), typeof(UIDialog.ButtonConfirm)})
                links.Add(new UIDialog.TypeLink(type, button));
            typeof(UIDialog).GetField("links", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_dialog, links.ToArray());
        }

        private static T Prefab<T>(Transform _parent) where T : Component
        {
            var prefab = new GameObject(typeof(T).Name);
            prefab.transform.SetParent(_parent, false);
            return prefab.AddComponent<T>();
        }
    }
}

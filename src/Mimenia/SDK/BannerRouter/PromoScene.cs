using System;
using System.Reflection;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// What the game's scene holds for the promotion, built in code from Content/promo.json: the
    /// BannerRouter with its level and install rewards, the rotating promo icon on the HUD, and
    /// the quests of the friends window with their buttons.
    /// </summary>
    public static class PromoScene
    {
        /// <summary> Call once the Player and the windows exist, before the first frame </summary>
        public static BannerRouter Create(Transform _hud)
        {
            var data = Content.Read("promo") ?? new JsonObject();

            var routerObject = new GameObject("BannerRouter");
            routerObject.SetActive(false);
            var router = routerObject.AddComponent<BannerRouter>();
            router.Level = data.Get("level", router.Level);
            router.InstallRewards = ReadItems(data.Get<JsonArray>("installRewards", null));
            routerObject.SetActive(true);

            var icon = new GameObject("BannerRouterButton");
            icon.transform.SetParent(_hud, false);
            // The icon scales in and out as a whole: its tween is on the icon itself.
            icon.AddComponent<TweenScale>();
            icon.AddComponent<BannerRouterButton>();

            var friends = GUIManager.Instance.GetWindow<UISuperFriendly>();
            var questsField = typeof(UISuperFriendly).GetField("questData", BindingFlags.Instance | BindingFlags.NonPublic);
            var questType = questsField.FieldType.GetElementType();
            var questList = data.Get<JsonArray>("friendsQuests", new JsonArray());
            var quests = Array.CreateInstance(questType, questList.Count);
            for (int i = 0; i < questList.Count; i++)
            {
                var questData = (JsonObject) questList[i];
                object quest = Activator.CreateInstance(questType);
                questType.GetField("Tag").SetValue(quest, questData.Get("tag", string.Empty));
                questType.GetField("Reaward").SetValue(quest, new Item(questData.Get("reward", new JsonObject())));
                questType.GetField("Parameter").SetValue(quest, questData.Get("parameter", 0));
                quests.SetValue(quest, i);
            }
            questsField.SetValue(friends, quests);

            // One quest button each, under the window (their own parts are wired by the engine).
            var buttons = new UISuperFriendlyButton[quests.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = new GameObject("quest" + (i + 1));
                button.transform.SetParent(friends.transform, false);
                buttons[i] = button.AddComponent<UISuperFriendlyButton>();
            }
            typeof(UISuperFriendly).GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(friends, buttons);

            return router;
        }

        /// <summary>
        /// The host's wait: runs frames for _seconds. The promo table is read off the game's thread
        /// in real time, so a frame first waits (a few seconds at most) for a reading under way.
        /// </summary>
        public static void Wait(float _seconds)
        {
            int frames = (int) Math.Ceiling(_seconds / EngineHost.FrameSeconds - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                BannerRouter.parsing?.Wait(5000);
                EngineHost.Step();
            }
        }

        private static Item[] ReadItems(JsonArray _list)
        {
            var result = new Item[_list == null ? 0 : _list.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Item((JsonObject) _list[i]);
            return result;
        }
    }
}

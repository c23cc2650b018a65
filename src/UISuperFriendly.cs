/*
 * A window for three Facebook quests done in order: log in, visit the group, and reach a number of
 * friends. Progress is kept in a static float questStage, saved with player data under "fbquest".
 * Whole numbers count finished quests, and 1.5 means the group was opened but not yet rewarded.
 * Load rebuilds the buttons with only the next quest clickable and completes steps that have no
 * reward. A press either grants a reward that is ready or starts that quest's action.
 */
using System;
using System.Collections;
using Facebook.Unity;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Items;
using Mimenia.SDK.BannerRouter;

public class UISuperFriendly : BannerRouterWindow
{
    [Serializable]
    private class FbQuest
    {
        [LocaleTag]
        public string Tag;
        public Item Reaward;
        public int Parameter;
    }

    /// <summary>
    /// Static, so progress is shared by all instances and lasts between openings. It is a float so
    /// that 1.5 can be stored.
    /// </summary>
    private static float questStage = 0;
    /// <summary>
    /// The cast truncates, so a stage of 1.5 reads as 1.
    /// </summary>
    public static int QuestStage { get { return (int)questStage; } }
    public static bool QuestDone { get { return questStage >= 3; } }


    [SerializeField]
    FbQuest[] questData = new FbQuest[3];

    [Header("Facebook Quests")]
    [SerializeField]
    private UISuperFriendlyButton[] buttons;

    private const string TakeRewardTag = "take_reward";

    [Header("Install Quests Hint")]
    [SerializeField]
    private Button hintButton;
    [SerializeField]
    private GameObject hint;

    [Header("General")]
    [SerializeField]
    private Button CloseButton;

    public override void OnOpen()
    {
        CloseButton.onClick.AddListener(() => Close());

        hint.SetActive(false);
        hintButton.onClick.AddListener(() => hint.SetActive(!hint.activeSelf));
        Load();

        if (myFile == null)
        {
            bannerButton.gameObject.SetActive(false);
        }

        base.OnOpen();
    }

    public override void OnClose()
    {
        CloseButton.onClick.RemoveAllListeners();
        hintButton.onClick.RemoveAllListeners();
        hint.SetActive(false);

        base.OnClose();
    }

    private Action<int> onClick;

    protected override void Awake()
    {
        onClick += FBButtonPressed;

        // Unsubscribing first keeps a repeated Awake from registering the handlers twice.
        PlayerData.SerializationUnsubscribe("fbquest");
        PlayerData.SerializationSubscribe<JsonObject>("fbquest", OnSerialize, OnDeserialize);
    }

    private void OnDeserialize(Player player, JsonObject jsonObject)
    {
        questStage = JSONHelper.Get<float>(jsonObject, "questStage");
    }

    private JsonObject OnSerialize(Player player)
    {
        JsonObject result = new JsonObject();

        result["questStage"] = questStage;

        return result;
    }

    private bool CheckReward(int _stage)
    {
        // Stage 1 is ready when nothing is done yet and Facebook is logged in. Stage 2 is ready
        // only strictly between 1 and 2, which is the 1.5 set on opening the group. Stage 3 is
        // ready at stage 2 once the friend count reaches the third quest's Parameter.
        if ((_stage == 1 && QuestStage == 0 && SocialManager.facebookLoggedIn) ||
                (_stage == 2 && questStage > 1f && questStage < 2f) ||
                (_stage == 3 && QuestStage == 2 && SocialManager.friends.Count >= questData[2].Parameter))
        {
            return true;
        }

        return false;
    }

    private bool IsRewardedStep(int _stage)
    {
        // Stages are 1-based, so stage 1 reads questData[0].
        return (questData[_stage - 1].Reaward.Count > 0);
    }

    void GiveReward(Item reward, string title)
    {
        if (reward.Count <= 0)
        {
            return;
        }

        // Item effects are held back and played only when the player presses collect, which then
        // reopens this window.
        Player.Current.Items.EffectDelayBegin();
        Player.Current.Items.AddItem(reward, null, Mimenia.SDK.Plugins.StatisticTag.Quest, ProcessMethod.AddPool);
        var stack = Player.Current.Items.EffectDelayEnd();

        UIDialog.ShowQueued(Language.Get("fb_friendly"),
            new UIDialog.Label(Language.Get("gift_text")),
            new UIDialog.ItemList(new[] { reward }),
            new UIDialog.ButtonDefault(Language.Get("collect"), () =>
            {
                Player.Current.Items.EffectDelayExecute(stack);
                Open();
            }, true));
    }

    private IEnumerator delayLoad()
    {
        yield return new WaitForSeconds(0.25f);
        Load();
    }

    public void FBButtonPressed(int FBType)
    {
        // Only later stages react. For example, at 1.5 a press on 2 passes the check, sets the
        // stage to 2 and gives the reward.
        if (FBType > questStage)
        {
            if (CheckReward(FBType))
            {
                questStage = FBType;
                GiveReward(questData[FBType - 1].Reaward, "fb_friendly");
            }
            else
            {
                if (FBType == 1 && questStage < 1)
                {
                    SocialManager.FacebookLogin(Load);
                }
                else if (FBType == 2 && questStage < 2)
                {
                    // Marks the visit before opening the group, so the reward is ready on the next
                    // Load.
                    questStage = 1.5f;
                    SocialManager.OpenGroupFBApp();
                }
                else if (FBType == 3 && questStage < 3)
                {
                    SocialManager.AppRequest();
                    Close();
                }
            }
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // Returning to the app, for example after login or the group page, refreshes the buttons.
        if (hasFocus && IsOpened)
        {
            Load();
        }
    }

    private string GetQuestName(int FBType)
    {
        if (CheckReward(FBType))
        {
            return TakeRewardTag.Localize();
        }

        return Language.Get(questData[FBType - 1].Tag, questData[FBType - 1].Parameter.ToString());
    }

    public void Load()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            int FBType = i + 1;

            // Steps whose reward count is zero are completed here without a dialog.
            if (CheckReward(FBType) && !IsRewardedStep(FBType))
            {
                FBButtonPressed(FBType);
            }

            

            // The button whose index equals the stage is the clickable one. Earlier buttons get
            // true as the last argument and later ones false.
            if (i == QuestStage)
            {
                buttons[i].Init(() => onClick.Execute(FBType), GetQuestName(FBType), questData[i].Reaward.Count, false);
            }
            else
            {
                buttons[i].Init(null, GetQuestName(FBType), questData[i].Reaward.Count, FBType <= QuestStage);
            }
        }
    }
}

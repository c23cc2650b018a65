using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Asks the player to rate the game in the store, until the player has done so </summary>
public class UIVoteInterface : WindowBase
{
    private const string VotedKey = "voted";

    [SerializeField]
    private Button voteButton;
    [SerializeField]
    private Button laterButton;

    protected override void Awake()
    {
        base.Awake();
        voteButton.onClick.AddListener(Vote);
        laterButton.onClick.AddListener(Close);
    }

    /// <summary> Opens the window once no other window is open, unless the player has rated the game </summary>
    public void ShowVoteInterface()
    {
        if (!PlayerPrefs.HasKey(VotedKey))
            GUIManager.Instance.OpenWindowQueued<UIVoteInterface>();
    }

    private void Vote()
    {
        PlayerPrefs.SetInt(VotedKey, 1);
        NativeTools.OpenURL(BundleManager.AppLink());
        Close();
    }
}

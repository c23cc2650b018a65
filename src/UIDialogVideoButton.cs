using System;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine.UI;

/// <summary>
/// The dialog's rewarded video (UIDialog.VideoButton): shown while a video is ready; a press
/// closes the dialog and plays the video, and a video watched to its reward grants the item.
/// </summary>
public class UIDialogVideoButton : UIDialogPart
{
    public Button Button;
    public Image ItemIcon;
    public Text ItemCount;

    public override void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed)
    {
        var info = (UIDialog.VideoButton) _data;
        gameObject.SetActive(AdsMimenia.RewardVideoReady());
        ItemIcon.sprite = info.RecievedItem.Data.icon;
        ItemCount.text = info.RecievedItem.Count.ToString();

        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(() =>
        {
            _owner.Close();
            AdsMimenia.ShowRewardVideo(_isOk =>
            {
                if (!_isOk)
                    return;
                Player.Current.Items.AddItem(info.RecievedItem, null, StatisticTag.BONUS);
                info.OnWatched.Execute();
            }, info.ActionID);
        });
    }
}

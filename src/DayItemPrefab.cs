using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary> One day of the daily bonus calendar: its number, its reward and whether it is past, today or to come </summary>
public class DayItemPrefab : MonoBehaviour
{
    [SerializeField]
    private Text dayText;
    [SerializeField]
    private Text rewardText;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text stateText;

    public void Show(int _index, int _bonusPosition, Item _reward)
    {
        dayText.text = Language.Get("daily_day", (_index + 1).ToString());
        rewardText.text = _reward.Data.name.Localize() + " x" + (int) _reward.Count;
        icon.sprite = _reward.Data.icon;
        stateText.text = Language.Get(_index < _bonusPosition ? "daily_taken" : _index == _bonusPosition ? "daily_today" : "daily_later");
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary> One quest of the friends window: its text, its reward count, and a done mark </summary>
public class UISuperFriendlyButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Text label;
    [SerializeField] private Text rewardCount;
    [SerializeField] private GameObject doneMark;

    /// <summary> A null _onClick leaves the button inactive </summary>
    public void Init(Action _onClick, string _text, int _rewardCount, bool _done)
    {
        button.onClick.RemoveAllListeners();
        if (_onClick != null)
            button.onClick.AddListener(() => _onClick());
        button.interactable = _onClick != null;
        label.text = _text;
        rewardCount.text = _rewardCount.ToString();
        rewardCount.gameObject.SetActive(_rewardCount > 0 && !_done);
        doneMark.SetActive(_done);
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary> A line of a trade window (the market, the order board): a text and a button that acts on it </summary>
public class UITradeRow : MonoBehaviour
{
    [SerializeField] private Text label;
    [SerializeField] private Button button;

    /// <summary> Names the line, shows the text, and offers the button when there is an action </summary>
    public void Init(string _name, string _text, Action _onClick)
    {
        gameObject.name = _name;
        label.text = _text;
        button.gameObject.SetActive(_onClick != null);
        button.onClick.RemoveAllListeners();
        if (_onClick != null)
            button.onClick.AddListener(() => _onClick());
    }
}

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary> A bonus of the subscription in the subscribe window; its button shows the bonus's details as a hint </summary>
public class UISubscribeItem : MonoBehaviour
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Button infoButton;

    public int index;
    private VIP.Bonus bonus;

    public void Init(VIP.Bonus _bonus)
    {
        bonus = _bonus;
        title.text = _bonus.Title;
        description.text = _bonus.Description;
        icon.sprite = _bonus.Icon;
        infoButton.onClick.RemoveAllListeners();
        infoButton.onClick.AddListener(ShowInfo);
    }

    private void ShowInfo()
    {
        GUIManager.Instance.GetWindow<UISubscribe>().ShowHint(this, bonus.ExtraDescription);
    }
}

/*
 * Window that lists the supported languages and switches the game language when one of them is
 * clicked. Awake wires the back and close buttons. The first OnOpen builds one option button per
 * LanguageNames entry, skipping any code that Language.HasLanguage rejects, and later opens keep
 * those buttons.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UILanguageSelect : WindowBase
{
    public Button BackButton;
    public Button CloseButton;
    public GUIList Options;
    public LanguageInfo[] LanguageNames = new LanguageInfo[0];

    protected override void Awake()
    {
        base.Awake();

        if (BackButton != null)
        {
            // Back opens the settings interface window.
            BackButton.onClick.AddListener(() => { GUIManager.Instance.OpenWindow<UISettingsInterface>(); });
        }

        if (CloseButton != null)
        {
            CloseButton.onClick.AddListener(Close);
        }
    }

    /// <summary>
    /// Guards the build so it runs once. Without it, every OnOpen would request more items from
    /// Options and attach more click listeners.
    /// </summary>
    private bool isInit;
    private void Init()
    {
        if (isInit)
        {
            return;
        }

        isInit = true;

        for (int i = 0; i < LanguageNames.Length; i++)
        {
            if (!Language.HasLanguage(LanguageNames[i].Code))
            {
                continue;
            }

            UILanguageSelectButton button = Options.GetItem<UILanguageSelectButton>();
            button.Init(LanguageNames[i]);
            // Copied into a local so the lambda keeps this entry's code. Capturing i would see
            // LanguageNames.Length by click time and index out of range.
            LanguageCode code = LanguageNames[i].Code;
            button.Button.onClick.AddListener(() => { Language.SwitchLanguage(code); });
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();
        Init();
    }

    [System.Serializable]
    public class LanguageInfo
    {
        public LanguageCode Code;
        public string LocalName;
    }
}

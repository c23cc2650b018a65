using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// The settings window: its language button shows the current language and opens the language
    /// window. It also sends the player's problem reports.
    /// </summary>
    public class UISettingsInterface : WindowBase
    {
        private const string ReportAddress = "support@mimenia.com";

        public Text Title;
        public UILanguageSelectButton LanguageButton;
        public Button CloseButton;

        protected override void Awake()
        {
            base.Awake();
            CloseButton.onClick.AddListener(Close);
            LanguageButton.ShowAsCurrentLanguage = true;
            LanguageButton.Button.onClick.AddListener(() => { GUIManager.Instance.OpenWindow<UILanguageSelect>(); });
        }

        public override void OnOpen()
        {
            base.OnOpen();
            LanguageReciever.OnLanguageChanged += ShowTexts;
            ShowTexts(Language.CurrentLanguage);
            UILanguageSelect languages = GUIManager.Instance.GetWindow<UILanguageSelect>();
            UILanguageSelect.LanguageInfo current = languages == null ? null : Array.Find(languages.LanguageNames, _info => _info.Code == Language.CurrentLanguage);
            if (current != null)
                LanguageButton.Init(current);
        }

        public override void OnClose()
        {
            base.OnClose();
            LanguageReciever.OnLanguageChanged -= ShowTexts;
        }

        private void ShowTexts(LanguageCode _code)
        {
            Title.text = Language.Get("settings");
        }

        /// <summary> Opens the settings and a mail to support with the report and the player's id </summary>
        public static void MakeReport(string _message)
        {
            GUIManager.Instance.OpenWindow<UISettingsInterface>();
            string body = "Id: " + Player.Current.UserId + "\nVersion: " + Player.VersionCurrent + "\n" + _message;
            Application.OpenURL("mailto:" + ReportAddress + "?subject=" + Uri.EscapeDataString("Report") + "&body=" + Uri.EscapeDataString(body));
        }
    }
}

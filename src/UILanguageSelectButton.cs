/*
 * One language entry in a list. It shows the language's local name, shows a tick when that
 * language is current, and swaps the font through LanguageFontSwapperSettings. When
 * ShowAsCurrentLanguage is set, it skips the font swap and re-initialises itself to whatever
 * language is current, looked up in the UILanguageSelect window. While enabled, ChangedLanguage is
 * subscribed to LanguageReciever.OnLanguageChanged, and OnDisable removes it.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button), typeof(RectTransform))]
public class UILanguageSelectButton : GUIItem
{
    public Text Text;
    public Button Button;
    public GameObject ActiveLanguageTick;
    public bool ShowAsCurrentLanguage = false;

    /// <summary>
    /// Captured from the prefab text on the first Init, so later calls start each swap from these
    /// values.
    /// </summary>
    private Font originalFont;
    private int originalSize;
    private float originalLineSpacing;
    private LanguageCode usedCode;

    public void Init(UILanguageSelect.LanguageInfo _info)
    {
        Init();

        if (_info == null)
        {
            return;
        }

        usedCode = _info.Code;
        // Refreshes the tick against the newly set usedCode.
        ChangedLanguage(Language.CurrentLanguage);

        if (!ShowAsCurrentLanguage)
        {
            // A null originalFont means this is the first call, so the values are recorded. On
            // later calls they are restored first, so a fontResize of 1.2 on size 20 gives 24
            // every time instead of 24 and then (int)(1.2*24)=28.
            if (originalFont == null)
            {
                originalFont = Text.font;
                originalSize = Text.fontSize;
                originalLineSpacing = Text.lineSpacing;
            }
            else
            {
                Text.font = originalFont;
                Text.fontSize = originalSize;
                Text.lineSpacing = originalLineSpacing;
            }

            LanguageFontSwapperSettings.SwapInfo usedFont = LanguageFontSwapperSettings.GetInfo(usedCode);

            if (usedFont != null)
            {
                foreach (LanguageFontSwapperSettings.SwapTarget swap in usedFont.Swaps)
                {
                    // Matches against the recorded original font, not the current Text.font, which
                    // an earlier swap may have changed.
                    if (swap.Source == originalFont)
                    {
                        Text.font = swap.Target;
                        // A fontResize of zero or below keeps the size. spacingResize is always
                        // multiplied in, so 1 leaves spacing unchanged.
                        if (swap.fontResize > 0)
                        {
                            Text.fontSize = (int)(swap.fontResize * Text.fontSize);
                        }

                        Text.lineSpacing = Text.lineSpacing * swap.spacingResize;
                        break;
                    }
                }
            }
        }

        Text.text = _info.LocalName;
    }

    public override void Deinit()
    {
        base.Deinit();
    }

    private void OnEnable()
    {

        // While the GUIManager is initialising, nothing is subscribed. Removing a handler that was
        // never added in OnDisable does nothing.
        if (GUIManager.IsInitializing)
        {
            return;
        }

        if (ShowAsCurrentLanguage)
        {
            SetCurrentLanguage(Language.CurrentLanguage);
        }

        ChangedLanguage(Language.CurrentLanguage);
        LanguageReciever.OnLanguageChanged += ChangedLanguage;
    }

    private void OnDisable()
    {
        LanguageReciever.OnLanguageChanged -= ChangedLanguage;
    }

    private void SetCurrentLanguage(LanguageCode _code)
    {
        // Does nothing if there is no GUIManager instance or the window is not found.
        UILanguageSelect langSelect = GUIManager.Instance?.GetWindow<UILanguageSelect>();

        if (langSelect != null)
        {
            UILanguageSelect.LanguageInfo currentLang =
                System.Array.Find(langSelect.LanguageNames, (_info) => _info.Code == Language.CurrentLanguage);

            // The usedCode check ends the recursion: Init calls ChangedLanguage, which comes back
            // here, but by then usedCode already equals the current code.
            if (currentLang != null && currentLang.Code != usedCode)
            {
                Init(currentLang);
            }
        }
    }

    public void ChangedLanguage(LanguageCode _code)
    {
        if (ActiveLanguageTick != null)
        {
            // The tick is visible only on the entry whose code equals the code passed in.
            ActiveLanguageTick.SetActive(usedCode == _code);
        }

        if (ShowAsCurrentLanguage)
        {
            SetCurrentLanguage(Language.CurrentLanguage);
        }
    }
}

using System;

/// <summary> Tells the texts on screen that the game's language has changed </summary>
public static class LanguageReciever
{
    public static event Action<LanguageCode> OnLanguageChanged;

    /// <summary> Called by Language when it switches to another language </summary>
    public static void LanguageChanged(LanguageCode _code)
    {
        OnLanguageChanged.Execute(_code);
    }
}

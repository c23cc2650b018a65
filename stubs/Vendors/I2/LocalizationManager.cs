// Stand-in for I2 Localization (namespace I2.Loc).
// src/ only imports the namespace (Area.cs) and calls none of its members; the game translates
// through its own Language class and string.Localize(). This type exists so the namespace does.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}

/*
 * Parses "major.minor" version strings and compares versions by Major first, then Minor. An empty
 * string, or a part that is not a number, leaves both fields at -1, which IsDefined reports as
 * undefined.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary> A version of the game, "major.minor" </summary>
    public class GameVersion
    {
        public readonly int Major;
        public readonly int Minor;

        public static GameVersion Current => new GameVersion(Application.version);

        public GameVersion(int _major, int _minor)
        {
            Major = _major;
            Minor = _minor;
        }

        public GameVersion(string _version)
        {
            // Both fields keep -1 on every early return; a parsed Major is only stored once Minor
            // has parsed too.
            Major = Minor = -1;
            if (string.IsNullOrEmpty(_version))
                return;
            string[] parts = _version.Split('.');
            // Minor starts at 0, so "3" parses as 3.0, and "1.2.5" as 1.2.
            int major, minor = 0;
            if (!int.TryParse(parts[0], out major) || (parts.Length > 1 && !int.TryParse(parts[1], out minor)))
                return;
            Major = major;
            Minor = minor;
        }

        public bool IsDefined()
        {
            return Major >= 0 && Minor >= 0;
        }

        public static bool operator >(GameVersion _a, GameVersion _b)
        {
            // Parts compare as numbers: 1.10 > 1.9 holds since 10 > 9, and 2.0 > 1.9 holds on
            // Major alone.
            return _a.Major != _b.Major ? _a.Major > _b.Major : _a.Minor > _b.Minor;
        }

        public static bool operator <(GameVersion _a, GameVersion _b)
        {
            return _b > _a;
        }

        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }
}

// Stand-in for ClockStone's Audio Toolkit (global class AudioController).
// There is no sound output: Play records which audio id was asked for, so a caller or a test can
// see what would have been heard.
using System.Collections.Generic;

public static class AudioController
{
    private const int HistorySize = 32;

    private static readonly Queue<string> played = new Queue<string>();

    /// <summary>The last audio ids played, oldest first (at most 32).</summary>
    public static IReadOnlyCollection<string> Played => played;

    public static int PlayCount { get; private set; }

    public static void Play(string _audioId)
    {
        if (string.IsNullOrEmpty(_audioId)) return;
        PlayCount++;
        played.Enqueue(_audioId);
        if (played.Count > HistorySize) played.Dequeue();
    }
}

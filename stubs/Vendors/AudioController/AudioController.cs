// Stand-in for ClockStone's Audio Toolkit (global class AudioController).
// There is no sound output: Play does nothing.
public static class AudioController
{
    public static void Play(string _audioId)
    {
    }
}

namespace Mimenia.SDK
{
    /// <summary> A side on the map grid: Up is +z, Right is +x </summary>
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left
    }
}

namespace Rebellion
{
    /// <summary>
    /// Which hand of a two-handed boss (StoneStatueHandController.HandType).
    /// </summary>
    public enum HandSide
    {
        Left = 0,
        Right = 1
    }
}

namespace Rebellion
{
    /// <summary>
    /// A side of a map or room, in turn from Left; End (and Max) ends a loop over the sides.
    /// </summary>
    public enum Direction2
    {
        Left,
        Top,
        Right,
        Bottom,
        End,
        Max = End,
    }
}

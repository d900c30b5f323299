namespace Rebellion
{
    /// <summary>
    /// Axis on which a map joins the one before it. Its value is the forward side as a
    /// Direction2: a horizontal map exits on the Right, a vertical one at the Top. Horizontal is
    /// horizontal under another spelling.
    /// </summary>
    public enum Orientation
    {
        vertical = Direction2.Top,
        horizontal = Direction2.Right,
        Horizontal = horizontal
    }
}

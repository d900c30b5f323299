namespace Rebellion
{
    /// <summary>
    /// Axis on which a map joins the one before it; cast to Direction2 for its forward side.
    /// Horizontal is horizontal under another spelling.
    /// </summary>
    public enum Orientation
    {
        horizontal,
        vertical,
        Horizontal = horizontal
    }
}

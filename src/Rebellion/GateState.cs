namespace Rebellion
{
    /// <summary>
    /// State of a gate prop: it starts closed and is Moving while its open or close animation
    /// plays.
    /// </summary>
    public enum GateState
    {
        Closed,
        Moving,
        Open
    }
}

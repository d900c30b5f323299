namespace Rebellion
{
    /// <summary>
    /// State of a gate prop; a gate starts closed.
    /// </summary>
    public enum GateState
    {
        Closed,
        Open
    }
}

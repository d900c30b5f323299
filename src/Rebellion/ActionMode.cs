namespace Rebellion
{
    /// <summary>
    /// A priority: of targets to pick, of units to spawn.
    /// </summary>
    public enum ActionMode
    {
        Low,
        Normal,
        High,
    }
}

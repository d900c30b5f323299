namespace Rebellion
{
    /// <summary>
    /// A game-wide service that ModuleLocator holds by type.
    /// </summary>
    public interface GameModule
    {
    }
}

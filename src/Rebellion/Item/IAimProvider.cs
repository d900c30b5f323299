namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component told when its owner loses its target.
    /// </summary>
    public interface IAimProvider
    {
        void OnLoseTarget(Unit2 target);
    }
}

namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component told when its owner finds a target.
    /// </summary>
    public interface ITargetListener
    {
        void OnFindTarget(Unit2 target);
    }
}

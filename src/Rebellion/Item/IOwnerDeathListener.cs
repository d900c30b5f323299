namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component told when the weapon's owner dies.
    /// </summary>
    public interface IOwnerDeathListener
    {
        void OnOwnerDie(Unit2 owner);
    }
}

namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component told when its weapon is unequipped.
    /// </summary>
    public interface IUnequipListener
    {
        void OnUnequip(Unit2 owner);
    }
}

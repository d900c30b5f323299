namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component set up with the weapon's item and owner when the weapon controller is
    /// initialised.
    /// </summary>
    public interface IChargeable
    {
        void Init(WeaponItem item, Unit2 owner);
    }
}

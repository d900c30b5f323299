namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component told when its weapon is equipped by owner.
    /// </summary>
    public interface EquipComponent
    {
        void Equip(Unit2 owner);
    }
}

namespace Rebellion.Item
{
    /// <summary>
    /// The weapon component that performs an attack when the weapon controller fires.
    /// </summary>
    public interface IWeaponAttack
    {
        void OnAttack();
    }
}

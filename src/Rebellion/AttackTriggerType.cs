namespace Rebellion
{
    /// <summary>
    /// How a weapon's attack button fires; the value is the weapon table's TriggerType.
    /// </summary>
    public enum AttackTriggerType
    {
        Normal = 0,
        Charge = 1
    }
}

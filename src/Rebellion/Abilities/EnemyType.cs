namespace Rebellion.Abilities
{
    /// <summary>
    /// The rank of an enemy that a damage bonus applies to.
    /// </summary>
    public enum EnemyType
    {
        Normal,
        Elite,
        Boss,
    }
}

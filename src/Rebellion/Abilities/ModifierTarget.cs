namespace Rebellion.Abilities
{
    /// <summary>
    /// What a modifier is put on: a unit, a bullet or an item. Parsed from a modifier's "Target" key.
    /// </summary>
    public enum ModifierTarget
    {
        Unit,
        Bullet,
        Item,
    }
}

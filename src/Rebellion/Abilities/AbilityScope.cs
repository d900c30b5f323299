namespace Rebellion.Abilities
{
    /// <summary>
    /// Where an ability comes from: the unit itself, an item, or a random pick.
    /// </summary>
    public enum AbilityScope
    {
        Unit,
        Item,
        Random,
    }
}

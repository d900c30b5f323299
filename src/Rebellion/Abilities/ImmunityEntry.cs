namespace Rebellion.Abilities
{
    /// <summary>
    /// One entry of a modifier's States block: the state and whether the modifier turns it on or off.
    /// </summary>
    public struct ImmunityEntry
    {
        public UnitState2 State;
        public bool Enabled;
    }
}

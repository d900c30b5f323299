namespace Rebellion
{
    /// <summary>
    /// The team or side of a unit; the battle simulation also tags its soldiers, towers and bullets with it.
    /// </summary>
    public enum UnitKind
    {
        Hero,
        Creep,
        Soldier,
        Tower,
        Bullet,
    }
}

namespace Rebellion
{
    /// <summary>
    /// A unit component that a spawner hands the unit's config id and team to.
    /// </summary>
    public interface IBulletTarget
    {
        void SetUnit(int id, UnitKind team);
    }
}

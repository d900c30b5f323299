namespace Rebellion
{
    /// <summary>
    /// A unit component that follows the unit's statuses; the controller hands it the statuses that a change replaced.
    /// </summary>
    public interface IHeroVisual
    {
        void OnStateUpdate(UnitState2 state);
    }
}

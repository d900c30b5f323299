namespace Rebellion
{
    /// <summary>
    /// A unit component told that its unit is being removed (DeathComponent.DestroySelf); the flag
    /// says whether the unit goes back to its pool.
    /// </summary>
    public interface IDestroyListener
    {
        void OnDestroyed(Unit2 unit, bool recycled);
    }
}

namespace Rebellion
{
    /// <summary>
    /// A unit component told of its unit's death (DeathComponent.NotifyDead), before the Died event.
    /// </summary>
    public interface IBulletEvents
    {
        void OnDead(Unit2 unit, Unit2 killer);
    }
}

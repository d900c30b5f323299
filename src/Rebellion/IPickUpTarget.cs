namespace Rebellion
{
    /// <summary>
    /// Something the hero can pick up or use when in range: the hero outlines the newest one and
    /// picks it up on the pick-up input.
    /// </summary>
    public interface IPickUpTarget
    {
        void OnPickUp(UnitController unit);
        void EnableOutLine(bool enable);
    }
}

namespace Rebellion
{
    /// <summary>
    /// A turning direction (ShipController.Steer, the stone statue's laser sweep).
    /// </summary>
    public enum FacingDirection
    {
        Clockwise = 0,
        CounterClockwise = 1
    }
}

namespace Rebellion
{
    /// <summary>
    /// How a unit moves: walking along the ground, or jumping from point to point.
    /// </summary>
    public enum MoveMode
    {
        Walk,
        Jump,
    }
}

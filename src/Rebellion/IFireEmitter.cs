namespace Rebellion
{
    /// <summary>
    /// An effect whose size follows a radius; SetRadius returns the scale ratio it applied.
    /// </summary>
    public interface IFireEmitter
    {
        float SetRadius(float radius);
    }
}

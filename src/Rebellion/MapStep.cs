namespace Rebellion
{
    /// <summary>
    /// Theme stage of a region: MapSystem enters it when the region loads, updates it each frame
    /// and exits it when the region is left.
    /// </summary>
    public abstract class MapStep
    {
        public virtual void Enter()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Exit()
        {
        }
    }
}

using Promises;

namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component that plays the attack animation, calling onHit at the hit frame; the
    /// promise tells whether it played.
    /// </summary>
    public interface AnimationPlayer
    {
        IPromise<bool> Play(System.Action onHit, float attackPerSpeed);
    }
}

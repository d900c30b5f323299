namespace Rebellion
{
    /// <summary>
    /// A script that runs the coroutines of CoroutineExtensions.
    /// </summary>
    public interface ScriptHost
    {
    }

    /// <summary>
    /// A script host under the name some scripts use.
    /// </summary>
    public interface ICoroutineOwner : ScriptHost
    {
    }

    /// <summary>
    /// A condition polled by a coroutine.
    /// </summary>
    public delegate bool ConditionDelegate();

    /// <summary>
    /// One step of a repeated coroutine, with its index.
    /// </summary>
    public delegate void IndexedStep(int index);
}

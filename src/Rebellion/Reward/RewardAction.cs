using Promises;

namespace Rebellion.Reward
{
    /// <summary>
    /// What a reward entry does when chosen; the panel closes once the promise resolves.
    /// </summary>
    public delegate IPromise2 RewardAction(RewardUI rui, RewardEntry info);
}

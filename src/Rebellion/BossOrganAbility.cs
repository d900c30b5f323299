using Promises;

namespace Rebellion
{
    /// <summary>
    /// A boss organ ability (the organ's AbilityN methods); the promise settles when the ability ends.
    /// </summary>
    public delegate IPromise2 BossOrganAbility();
}

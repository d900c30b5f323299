using Rebellion.Abilities;

namespace Rebellion
{
    /// <summary>
    /// Route entry: a property change that the route's monsters may get (Type changed by Op with
    /// Value).
    /// </summary>
    [System.Serializable]
    public class MonsterModify
    {
        public StatType Type;
        public AbilityOperation Op;
        public string Value;
    }
}

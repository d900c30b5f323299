/*
 * An ability action whose Execute does nothing, giving configs an action with no effect.
 */
using KVLib;
using Rebellion.Util;

namespace Rebellion.Abilities
{
    public class NoOpAbility2 : AbilityAction2
    {
        public NoOpAbility2(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
        }

        public override void Execute(Unit2 unit = null)
        {
        }
    }
}

/*
 * An action whose Execute does nothing, for config entries that need an action in place.
 */
using KVLib;

namespace Rebellion.Abilities
{
    public class NoOpAbility : AbilityAction2
    {
        public NoOpAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
     
        }

        public override void Execute(Unit2 target = null)
        {
        }
    }

}

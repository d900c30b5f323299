/*
 * Makes the caster stand through its InputCmp, doing nothing when the caster's controller has no
 * such component.
 */
using KVLib;

namespace Rebellion.Abilities
{
    public class StandAbility : AbilityAction2
    {
        public StandAbility(string abilityName, KeyValue cfgData, AbilityBase owner) : base(abilityName, cfgData, owner)
        {
        }

        public override void Execute(Unit2 intentCatster = null)
        {
            var actorCmp = context.GetCasterUnit().GetController().GetComponent<InputCmp>();
            if (actorCmp)
                actorCmp.Stand();
        }
    }
}

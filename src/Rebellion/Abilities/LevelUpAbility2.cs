/*
 * Raises the level of one named ability on the AbilityCmp of each resolved target; the name is
 * read from the Ability entry of data.
 */
using System.Collections.Generic;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 目標等能力升級
	/// </summary>
	public sealed class LevelUpAbility2 : AbilityAction2
	{
		//能力的名字
		string abilityName;

		public LevelUpAbility2 (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			abilityName = data ["Ability"].Value;
		}

        public override void Execute(Unit2 target = null)
        {
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);
            foreach (AbilityTarget abilityTarget in targets)
            {
                // The AbilityCmp is used without a null check, so each resolved target is expected
                // to carry one.
                abilityTarget.TargetUnit.GetSceneComponent<AbilityCmp>().LevelUpAbility(abilityName);
            }
            ListPool<AbilityTarget>.Release(targets);
        }
    }
}

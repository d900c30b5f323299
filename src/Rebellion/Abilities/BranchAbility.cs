/*
 * Picks between two nested action lists at run time: the constructor loads the OnTrue and OnFalse
 * blocks into separate lists, Execute reads the owner's ability item and runs one of them, and
 * Initialize forwards to every nested action in both. The true list runs only when the owner and
 * its ability item both exist and the item reports a first pickup; in every other case, including
 * when either one is null, the false list runs.
 */
using System.Collections.Generic;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 能力效果的分支結構
	/// 依能力物品是否為首次拾取判定，如果為true則執行OnTrue的能力效果，否則執行OnFalse的能力效果
	/// </summary>
	public sealed class BranchAbility : AbilityAction2
	{
		//條件成立時執行的效果
		List<AbilityAction2> onTrueActions;

		//條件不成立時執行的效果
		List<AbilityAction2> onFalseActions;

		//判定的條件
		string condition;

		public BranchAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			KVLib.KeyValue on_true = keyValue ["OnTrue"];
			// A missing block leaves its list null, and both Execute and Initialize skip a null
			// list.
			if (on_true != null)
			{
				onTrueActions = new List<AbilityAction2> ();                
				TargetResolver.LoadComponents(on_true, onTrueActions, context);
			}

			KVLib.KeyValue on_false = keyValue ["OnFalse"]; 
			if (on_false != null)
			{
				onFalseActions = new List<AbilityAction2> ();
				TargetResolver.LoadComponents(on_false, onFalseActions, context);
			}
		}

		public override void Execute(Unit2 target = null)
		{
			bool execute = false;
			if (owner != null && owner.AbilityItem != null) {
				execute = owner.AbilityItem.IsFirstPickup;
			}
			if (execute) {
				List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
				TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
				// The chosen list runs once for each resolved target whose unit is non-null, and
				// each run gets the target passed into Execute rather than the resolved unit, so
				// two such targets run every action twice.
				foreach (AbilityTarget abilityTarget in targets) {
					if (abilityTarget.TargetUnit != null) {

						if (onTrueActions != null) {
							foreach (AbilityAction2 ability in onTrueActions) {
								ability.Execute(target);
							}
						}
					}
				}
				ListPool<AbilityTarget>.Release (targets);

			} else {
				List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
				TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
				foreach (AbilityTarget abilityTarget in targets) {
					if (abilityTarget.TargetUnit != null) {

						if (onFalseActions != null) {
							foreach (AbilityAction2 ability in onFalseActions) {
								ability.Execute(target);
							}
						}
					}
				}
				ListPool<AbilityTarget>.Release (targets);

			}
		}

		public override void Initialize()
		{
			if (onTrueActions != null) {
				foreach (AbilityAction2 ability in onTrueActions) {
					ability.Initialize ();
				}
			}
			if (onFalseActions != null) {
				foreach (AbilityAction2 ability in onFalseActions) {
					ability.Initialize ();
				}
			}
		}
	}
}

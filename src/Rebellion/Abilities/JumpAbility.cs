/*
 * Holds a jump's distance and duration, read from the Distance and Duration keys, and a list of
 * nested actions from the OnJumpEnd block. The constructor loads that list through TargetResolver,
 * and Initialize forwards to each action in it.
 */
using System.Collections.Generic;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 對目標作跳躍
	/// </summary>
	public sealed class JumpAbility : AbilityAction2
	{
		//要跳躍的距離
		float jumpDistance;

		float duration;

		//跳躍結束後執行的效果
		List<AbilityAction2> onJumpEndActions;

		public JumpAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name ,keyValue, ability)
		{
			owner.TryGetFloat(keyValue["Distance"], ref jumpDistance); 
            owner.TryGetFloat(keyValue["Duration"], ref duration); 

			KVLib.KeyValue OnJumpEnd = keyValue["OnJumpEnd"];
			// Without an OnJumpEnd block the list stays null, and Initialize checks for that
			// before forwarding.
			if (OnJumpEnd != null)
			{
				onJumpEndActions = new List<AbilityAction2>();
				TargetResolver.LoadComponents (OnJumpEnd, onJumpEndActions, context);
			}
		}

		public override void Execute(Unit2 target = null)
		{
			List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
			foreach (AbilityTarget abilityTarget in targets) 
			{
				abilityTarget.TargetUnit.GetSceneComponent<MovementCmp> ();
			}
			ListPool<AbilityTarget>.Release (targets);
		}

		public override void Initialize()
		{
			if (onJumpEndActions != null) {
				foreach (AbilityAction2 effect in onJumpEndActions) {
					effect.Initialize ();
				}
			}
		}
	}
}

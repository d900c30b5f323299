/*
 * Links each resolved target unit into an owner and friend group. When the ability's modifier
 * blackboard holds data, the target is owned by the "unit0" entry, and every stored value becomes
 * its mutual AI friend. Its AI memory search also lets it take over its owner's aim target when it
 * has none. Without blackboard data, the target instead gets a death handler that hands ownership
 * of its friends to the first of them.
 */
using KVLib;
using Rebellion.Inconsistent;
using Rebellion.Util;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Rebellion.Abilities
{
	public class AssignUnitOwner
	{
		public static void AssignOwner(KeyValue data, AbilityBase abilityBase, Unit2 target)
		{
			Ability3 context = abilityBase.GetParamReader();
			var targets = ListPool<AbilityTarget>.Get();
			TargetResolver.ResolveTargets(targets, data["Target"], context, abilityBase, target);
			foreach (AbilityTarget abilityTarget in targets)
			{
				UnitController targetController = abilityTarget.TargetUnit.GetController();

				if (abilityBase.Modifiers.Data != null)
				{
					// The values include the unit0 entry itself, so the owner is also added as a
					// friend.
					object[] values = abilityBase.Modifiers.Data.Values.ToArray();
					targetController.Owner = abilityBase.Modifiers.Get("unit0") as Unit2;
					AiBrain ai = abilityTarget.TargetUnit.GetSceneComponent<AiBrain>();
					for (int i = 0; i < values.Length; i++)
					{

						var friend = values[i] as Unit2;
						ai.AddFriend(friend);
						friend.GetSceneComponent<AiBrain>().AddFriend(abilityTarget.TargetUnit);
					}
					// Runs on each AI search: an owned agent with no current aim target copies its
					// owner's current target.
					ai.Context.Memory.OnSearch += delegate (Geometry.AiAgent agent)
					{
						if (agent.Target.Owner != null)
						{
							var owner = agent.Target.Owner;
							AimTargetCmp self = agent.Target.GetSceneComponent<AimTargetCmp>();
							if (self.CurrentTarget == null)
								self.CurrentTarget = owner.GetSceneComponent<AimTargetCmp>().CurrentTarget;
						}
					};

				}
				else
				{
					abilityTarget.TargetUnit.GetSceneComponent<DeathComponent>().Died += new System.Action<Unit2>(OwnerDieCallback);
				}
			}
			ListPool<AbilityTarget>.Release(targets);
		}


		/// <summary>
		/// Removes itself from the dead unit, then promotes the first friend. For friends [A, B,
		/// C], A loses its owner and receives this handler, and B and C become owned by A, so the
		/// same handover repeats when A dies. With no friends, it only unsubscribes.
		/// </summary>
		static private void OwnerDieCallback(Unit2 unit)
		{
			unit.GetSceneComponent<DeathComponent>().Died -= new System.Action<Unit2>(OwnerDieCallback);
			List<Unit2> friends = unit.GetSceneComponent<AiBrain>().Friends;
			if (friends.Count > 0)
			{
				friends[0].GetController().Owner = null;
				friends[0].GetSceneComponent<DeathComponent>().Died += new System.Action<Unit2>(OwnerDieCallback);
				for (int i = 1; i < friends.Count; i++)
				{
					friends[i].GetController().Owner = friends[0];
				}
			}
		}

	}
}

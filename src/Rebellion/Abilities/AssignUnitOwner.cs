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
		/// <summary>
		/// With modifier data, each target gets "unit0" as its owner and becomes a mutual friend of
		/// every stored unit. It also copies the owner's aim target when it has none. Without data,
		/// the target's death hands ownership on to its friends.
		/// </summary>
		public static void AssignOwner(KeyValue data, AbilityBase e, Unit2 t)
		{
			Ability3 manager = e.GetParamReader();
			var result = ListPool<AbilityTarget>.Get();
			TargetResolver.ResolveTargets(result, data["Target"], manager, e, t);
			foreach (AbilityTarget item in result)
			{
				UnitController starsystemcmp = item.TargetUnit.GetController();

				if (e.Modifiers.Data != null)
				{
					// Every stored value is treated as a unit. Owner becomes null if "unit0" is
					// absent or is not a Unit2.
					object[] values = e.Modifiers.Data.Values.ToArray();
					starsystemcmp.Owner = e.Modifiers.Get("unit0") as Unit2;
					AiBrain ai = item.TargetUnit.GetSceneComponent<AiBrain>();
					for (int i = 0; i < values.Length; i++)
					{

						var target = values[i] as Unit2;
						ai.AddFriend(target);
						target.GetSceneComponent<AiBrain>().AddFriend(item.TargetUnit);
					}
					// The search handler is added on every call, so repeated assignment stacks
					// handlers.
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
					item.TargetUnit.GetSceneComponent<DeathComponent>().Died += new System.Action<Unit2>(OwnerDieCallback);
				}
			}
			ListPool<AbilityTarget>.Release(result);
		}


		/// <summary>
		/// Unsubscribes from the dead unit first. The first friend then becomes an ownerless
		/// leader, inherits this handler, and owns the remaining friends. With no friends, nothing
		/// is handed on.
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

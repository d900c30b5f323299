/*
 * A stun modifier built in code. The constructor assembles a States tree with stun and
 * no-move-input, marks the modifier as visible with the "modifier_stun" icon, and plays a
 * throttled sound at the target.
 */
using UnityEngine;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 晕眩状态
	/// </summary>
	public class StunDebuff : Ability2
	{
		public static StunDebuff Create(Unit2 caster, Unit2 target, Ability3 ability)
		{
			return new StunDebuff(caster, target, "modifier_stun_debuff", ability, null);
		}
		public StunDebuff(Unit2 caster, Unit2 target, string name, Ability3 ability, KVLib.KeyValue keyValues) : base(caster, target, name, ability, keyValues)
		{
			Attributes = AbilityAttribute.Stun;
			KVLib.KeyValue stunKv = new KVLib.KeyValue("MODIFIER_STATE_STUN");
			stunKv.Set("true");
			KVLib.KeyValue noMoveInputKv = new KVLib.KeyValue("MODIFIER_STATE_NO_MOVE_INPUT");
			noMoveInputKv.Set("true");
			KVLib.KeyValue statesKv = new KVLib.KeyValue("States");
			statesKv.AddChild(stunKv);
			statesKv.AddChild(noMoveInputKv);
			// 持续状态
			TextureName = "modifier_stun";
			IsHidden = false;
			// Boss and BossOrgan targets still get the modifier, icon and sound, but the stun
			// states are not applied to them.
			if (target.Kind != UnitKind2.BossOrgan && target.Kind != UnitKind2.Boss)
			{
				ParseStates(statesKv);
			}
			// Plays when the modifier is constructed, not in Activate.
			Singleton<SoundManager>.Instance.PlayThrottled(9035, target.GetController().transform.position, false);
		}
		public override void Activate()
		{
			base.Activate();
		}
	}
}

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
			KVLib.KeyValue keyValue = new KVLib.KeyValue("MODIFIER_STATE_STUN");
			keyValue.Set("true");
			KVLib.KeyValue keyValue2 = new KVLib.KeyValue("MODIFIER_STATE_NO_MOVE_INPUT");
			keyValue2.Set("true");
			KVLib.KeyValue keyValue3 = new KVLib.KeyValue("States");
			keyValue3.AddChild(keyValue);
			keyValue3.AddChild(keyValue2);
			// 持续状态
			TextureName = "modifier_stun";
			IsHidden = false;
			// Bosses and boss organs still carry the visible modifier and its sound, but get
			// neither the stun nor the no-move-input state.
			if (target.Kind != UnitKind2.BossOrgan && target.Kind != UnitKind2.Boss)
			{
				ParseStates(keyValue3);
			}
			// Plays at construction, so it sounds even if the modifier is never activated.
			Singleton<SoundManager>.Instance.PlayThrottled(9035, target.GetController().transform.position, false);
		}
		public override void Activate()
		{
			base.Activate();
		}
	}
}

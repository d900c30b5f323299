using UnityEngine;
using KVLib;

namespace Rebellion.Abilities
{
	public class SlowDebuffModifier : Ability2
	{
		public static SlowDebuffModifier CreateSlowDebuff(Unit2 caster, Unit2 target, Ability3 ability)
		{
			return new SlowDebuffModifier(caster, target, "modifier_slow_debuff", ability, null);
		}

		public SlowDebuffModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KeyValue config) : base(caster, target, name, ability, config)
		{
			Attributes = AbilityAttribute.Slow;
			KeyValue keyValue = new KeyValue("EffectName");
			keyValue.Set("ability/IceCluster");
			KeyValue keyValue2 = new KeyValue("EffectAttachType");
			keyValue2.Set("FOLLOW_ORIGIN");
			KeyValue keyValue3 = new KeyValue("MODIFIER_PROPERTY_MOVEMENT_SPEED_BONUS_PERCENT");
			// Default is -25 percent move speed; a positive ReserveStats.Bonus replaces it, so
			// Bonus 40 gives -40.
			int val = -25;
			ReserveStats hurtValues = caster.FindComponent<ReserveStats>();
			if (hurtValues != null && hurtValues.Bonus > 0)
			{
				val = -hurtValues.Bonus;
			}
			keyValue3.Set(val.ToString());
			KeyValue keyValue4 = new KeyValue("Properties");
			keyValue4.AddChild(keyValue3);
			SetEffect(keyValue, keyValue2);
			// Bosses show the effect but are not slowed.
			if (target.Kind != UnitKind2.BossOrgan && target.Kind != UnitKind2.Boss)
			{
				ParseProperties(keyValue4);
			}
		}
	}
}

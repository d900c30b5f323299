/*
 * Creates a slow debuff with an ice-cluster effect that lowers movement speed through a percentage
 * property, which is skipped for bosses and boss organs.
 */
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
			KeyValue effectNameKv = new KeyValue("EffectName");
			effectNameKv.Set("ability/IceCluster");
			KeyValue effectAttachTypeKv = new KeyValue("EffectAttachType");
			effectAttachTypeKv.Set("FOLLOW_ORIGIN");
			KeyValue moveSpeedBonusPercentKv = new KeyValue("MODIFIER_PROPERTY_MOVEMENT_SPEED_BONUS_PERCENT");
			// The default slow is 25 percent. A caster ReserveStats with a positive Bonus replaces
			// it, so Bonus 40 gives -40.
			int moveSpeedBonusPercent = -25;
			ReserveStats reserveStats = caster.FindComponent<ReserveStats>();
			if (reserveStats != null && reserveStats.Bonus > 0)
			{
				moveSpeedBonusPercent = -reserveStats.Bonus;
			}
			moveSpeedBonusPercentKv.Set(moveSpeedBonusPercent.ToString());
			KeyValue propertiesKv = new KeyValue("Properties");
			propertiesKv.AddChild(moveSpeedBonusPercentKv);
			SetEffect(effectNameKv, effectAttachTypeKv);
			if (target.Kind != UnitKind2.BossOrgan && target.Kind != UnitKind2.Boss)
			{
				ParseProperties(propertiesKv);
			}
		}
	}
}

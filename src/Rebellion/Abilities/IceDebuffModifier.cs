/*
 * Creates an ice debuff that gives the target the ice attribute and an ice-column effect, and
 * stuns it and blocks movement input unless it is a boss or boss organ. When a hero caster has an
 * ExtendedStats with positive Charge, the factory hooks the Removed event to deal extra ice damage
 * when the debuff ends. Activation plays a throttled sound.
 */
using UnityEngine;
using KVLib;

namespace Rebellion.Abilities
{
	public class IceDebuffModifier : Ability2
	{
		public static IceDebuffModifier CreateIceDebuff(Unit2 caster, Unit2 target, Ability3 ability)
		{
			var iceDebuff = new IceDebuffModifier(caster, target, "modifier_ice_debuff", ability, null);
			if (caster.Kind == UnitKind2.Hero)
			{
				ExtendedStats iceProperty = caster.FindComponent<ExtendedStats>();
				if (iceProperty == null)
				{
					Debug.LogError("no has IceProperty");
				}
				else if (iceProperty.Charge > 0)
				{
					iceDebuff.Removed += (sender, args) =>
					{
						var hurtBase = target.GetSceneComponent<HurtBaseCmp>();
						if (hurtBase != null)
						{
							var damageRate = caster.FindComponent<Damage2>();
							// The extra damage is the caster's Damage2 value scaled by Ceiling as
							// a percentage: Value 200 with Ceiling 30 gives 60.
							hurtBase.TakeDamage(caster,
								new DamageInfo(0f, damageRate.Value * iceProperty.Ceiling / 100f, false,
									DamageKind.IceAdd, true));
						}
					};
				}
			}

			return iceDebuff;
		}

		public IceDebuffModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KeyValue config) : base(caster, target, name, ability, config)
		{
			Attributes = AbilityAttribute.Ice;
			KeyValue effectNameKv = new KeyValue("EffectName");
			effectNameKv.Set("ability/IceClumn");
			KeyValue effectAttachTypeKv = new KeyValue("EffectAttachType");
			effectAttachTypeKv.Set("FOLLOW_ORIGIN");
			KeyValue stunKv = new KeyValue("MODIFIER_STATE_STUN");
			stunKv.Set("true");
			KeyValue noMoveInputKv = new KeyValue("MODIFIER_STATE_NO_MOVE_INPUT");
			noMoveInputKv.Set("true");
			KeyValue statesKv = new KeyValue("States");
			statesKv.AddChild(stunKv);
			statesKv.AddChild(noMoveInputKv);
			SetEffect(effectNameKv, effectAttachTypeKv);
			// Bosses and boss organs keep the visual effect but never receive the stun states.
			if (target.Kind != UnitKind2.BossOrgan && target.Kind != UnitKind2.Boss)
			{
				ParseStates(statesKv);
			}
		}

		public override void Activate() {
			base.Activate();
			Singleton<SoundManager>.Instance2.PlayThrottled(0, AffectedUnit.GetController().transform.position, false);
		}
	}
}

/*
 * Builds a fire damage-over-time debuff entirely in code. The constructor marks the modifier as
 * fire, optionally infectious, attaches a cluster effect, and registers an OnIntervalThink handler
 * whose fire-type Damage entry is kept in damageAction. CreateFireDebuff then sets heroDamage and
 * calls SetStacks, which needs damageAction from the constructor. Hero targets get slower ticks, a
 * movement speed property and their own damage value, and a throttled sound plays while the debuff
 * is active.
 */
using UnityEngine;
using KVLib;

namespace Rebellion.Abilities
{
	public class FireDebuffModifier : Ability2
	{
		private DealDamage damageAction;
		/// <summary>
		/// Tick damage for hero-team units; SetStacks uses 1 instead when this is zero.
		/// </summary>
		private int heroDamage;
		private UnityEngine.AudioSource audioSource;

		public static FireDebuffModifier CreateFireDebuff(Unit2 caster, Unit2 target, Ability3 ability, int level, int heroDamage = 1, bool infectious = false)
		{
			FireDebuffModifier fireDebuff = new FireDebuffModifier(caster, target, "modifier_fire_debuff", ability, null, infectious);
			fireDebuff.heroDamage = heroDamage;
			fireDebuff.SetStacks(level);
			return fireDebuff;
		}

		public FireDebuffModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KeyValue config, bool infectious = false) : base(caster, target, name, ability, config)
		{
			Attributes = AbilityAttribute.Fire;
			if (infectious)
			{
				Attributes |= AbilityAttribute.InfectFire;
			}
			// Non-hero targets take a tick every half second; hero targets are switched to every 2
			// seconds below.
			ThinkInterval = 0.5f;
			KeyValue effectNameKv = new KeyValue("EffectName");
			effectNameKv.Set("ability/FireCluster");
			KeyValue effectAttachTypeKv = new KeyValue("EffectAttachType");
			effectAttachTypeKv.Set("FOLLOW_ORIGIN");
			SetEffect(effectNameKv, effectAttachTypeKv);
			KeyValue targetKv = new KeyValue("Target");
			targetKv.Set("TARGET");
			KeyValue damageAmountKv = new KeyValue("Damage");
			// SetStacks later overwrites this amount through damageAction.
			damageAmountKv.Set("%damage");
			KeyValue damageTypeKv = new KeyValue("Type");
			damageTypeKv.Set("DAMAGE_TYPE_FIRE");
			KeyValue damageActionKv = new KeyValue("Damage");
			damageActionKv.AddChild(targetKv);
			damageActionKv.AddChild(damageAmountKv);
			damageActionKv.AddChild(damageTypeKv);
			KeyValue onIntervalThinkKv = new KeyValue("OnIntervalThink");
			onIntervalThinkKv.AddChild(damageActionKv);
			EventAbility intervalAbility = new EventAbility(this, onIntervalThinkKv.Key, onIntervalThinkKv);
			TriggerHandlers[onIntervalThinkKv.Key] = intervalAbility;
			// Keeps the parsed damage entry so later calls can change the tick damage without
			// rebuilding the handler.
			damageAction = (intervalAbility.FindEntry("Damage") as DealDamage);
			if (target.Kind == UnitKind2.Hero)
			{
				KeyValue moveSpeedBonusKv = new KeyValue("MODIFIER_PROPERTY_MOVEMENT_SPEED_BONUS");
				moveSpeedBonusKv.Set(1);
				ParseProperties(moveSpeedBonusKv);
				ThinkInterval = 2f;
			}
		}

		public void SetStacks(int level)
		{
			// The level is clamped to 0..3 for the four-entry table, so chapter index 0, which
			// gives level -1, reads entry 0.
			level = Mathf.Clamp(level, 0, FireDebuffModifier.DamageByLevel.Length - 1);
			this.damageAction.SetDamage(FireDebuffModifier.DamageByLevel[level]);
			// For hero-team units the table value is overwritten by heroDamage, or by 1 when
			// heroDamage is 0.
			if (AffectedUnit.Team == UnitKind.Hero)
			{
				if (heroDamage != 0)
				{
					damageAction.SetDamage(this.heroDamage);
					return;
				}
				damageAction.SetDamage(1);
			}
		}

		public override void Activate()
		{
			base.Activate();
			audioSource = Singleton<SoundManager>.Instance2.PlayThrottled(0, AffectedUnit.GetController().transform.position, false);
		}

		public override void Remove(bool force = false)
		{
			base.Remove(false);
			if (audioSource)
			{
				audioSource.Stop();
			}
		}

		private static int[] DamageByLevel = new int[]
		{
			25,
			25,
			25,
			25
		};
	}
}

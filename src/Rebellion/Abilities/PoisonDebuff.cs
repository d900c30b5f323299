/*
 * A poison modifier defined entirely in code. The constructor builds KeyValue trees for a particle
 * effect and an OnIntervalThink Damage action, then registers the handler and keeps its DealDamage
 * entry. Create then sets the damage per tick from a tier. Hero targets also get a -0.5 movement
 * speed property and tick every 2 seconds instead of every 1. Activate starts a sound at the unit,
 * and Remove stops it.
 */
using UnityEngine;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 毒素
	/// </summary>
	public sealed class PoisonDebuff : Ability2
	{
		public static PoisonDebuff Create(Unit2 caster, Unit2 target, Ability3 ability, int tier, int heroDamage = 0)
		{
			// Create passes null key-values, so all behavior comes from the constructor below. The
			// object initializer sets heroDamage after the constructor and before SetDamageTier
			// reads it.
			var modifier = new PoisonDebuff(caster, target, "modifier_poison_debuff", ability, null)
			{
				heroDamage = heroDamage
			};
			modifier.SetDamageTier(tier);
			return modifier;
		}

		public PoisonDebuff(Unit2 caster, Unit2 target, string name, Ability3 ability, KVLib.KeyValue keyValues) : base(caster, target, name, ability, keyValues)
		{
			Attributes = AbilityAttribute.Poison;
			// particle
			ThinkInterval = 1f;
			KVLib.KeyValue effectNameKv = new KVLib.KeyValue("EffectName");
			effectNameKv.Set("ability/PoisonCluster");
			KVLib.KeyValue effectAttachTypeKv = new KVLib.KeyValue("EffectAttachType");
			effectAttachTypeKv.Set("FOLLOW_ORIGIN");
			SetEffect(effectNameKv, effectAttachTypeKv);
			// with main script
			KVLib.KeyValue targetKv = new KVLib.KeyValue("Target");
			targetKv.Set("TARGET");
			KVLib.KeyValue damageAmountKv = new KVLib.KeyValue("Damage");
			damageAmountKv.Set("%damage");
			KVLib.KeyValue damageTypeKv = new KVLib.KeyValue("Type");
			damageTypeKv.Set("DAMAGE_TYPE_POISON");
			KVLib.KeyValue damageActionKv = new KVLib.KeyValue("Damage");
			damageActionKv.AddChild(targetKv);
			damageActionKv.AddChild(damageAmountKv);
			damageActionKv.AddChild(damageTypeKv);
			KVLib.KeyValue onIntervalThinkKv = new KVLib.KeyValue("OnIntervalThink");
			onIntervalThinkKv.AddChild(damageActionKv);
			EventAbility handler = new EventAbility(this, onIntervalThinkKv.Key, onIntervalThinkKv);
			TriggerHandlers[onIntervalThinkKv.Key] = handler;
			// Keeps the entry built from the "Damage" action so the amount can be changed after
			// construction.
			damageAction = handler.FindEntry("Damage") as DealDamage;
			
			if (target.Kind == UnitKind2.Hero)
			{
				// slow
				KVLib.KeyValue moveSpeedBonusKv = new KVLib.KeyValue("MODIFIER_PROPERTY_MOVEMENT_SPEED_BONUS");
				moveSpeedBonusKv.Set(-0.5f);
				ParseProperties(moveSpeedBonusKv);
				// Overrides the 1-second interval set above, so heroes take damage half as often.
				ThinkInterval = 2f;
			}
		}
		
		public void SetDamageTier(int tier)
		{
			// Clamps to the table's four slots: a tier of 7 becomes 3 and -1 becomes 0.
			tier = Mathf.Clamp(tier, 0, DamageByTier.Length - 1);
			damageAction.SetDamage(DamageByTier[tier]);
			// For an affected unit on the hero team, the tier value is replaced by heroDamage. If
			// heroDamage is 0, it becomes 1 per tick.
			if (AffectedUnit.Team == UnitKind.Hero)
			{
				if (heroDamage != 0)
				{
					damageAction.SetDamage(heroDamage);
				}
				else
				{
					damageAction.SetDamage(1);
				}
			}
		}
		public override void Activate()
		{
			base.Activate();
			// The handle is stored so Remove can stop it. Remove checks it before use.
			loopSound = Singleton<SoundManager>.Instance.PlayThrottled(0, AffectedUnit.GetController().transform.position, false);
		}
		public override void Remove(bool immediate = false)
		{
			base.Remove();
			if (loopSound)
			{
				loopSound.Stop();
			}
		}
		private static int[] DamageByTier = new int[] { 40, 40, 40, 40 };

		private DealDamage damageAction;

		private int heroDamage;
		private AudioSource loopSound;
	}
}

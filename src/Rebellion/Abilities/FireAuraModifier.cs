/*
 * Provides a fire-aura modifier that plays a throttled sound while active and stops it on removal.
 * It also has a static helper that spawns a thinker unit at the target's position and builds a
 * one-second, enemy-targeting fire AuraModifier for it. The helper assembles the aura's key-value
 * config in code and passes the aura and duration to the thinker's initialisation.
 */
using UnityEngine;
using KVLib;

namespace Rebellion.Abilities
{
	public class FireAuraModifier : Ability2
	{
		private UnityEngine.AudioSource audioSource;

		public static void SpawnFireAura(Unit2 caster, Unit2 target, Ability3 ability, float radius = 0.8f)
		{
			float duration = 1f;
			Unit2 thinker = UnitSpawnMgr.Instance.CreateThinker(caster, target.GetController().transform.position);
			KeyValue auraKv = new KeyValue("modifier_fire_aura_debuff");
			KeyValue effectNameKv = new KeyValue("EffectName");
			effectNameKv.Set("ability/HitFire");
			auraKv.AddChild(effectNameKv);
			KeyValue effectAttachTypeKv = new KeyValue("EffectAttachType");
			effectAttachTypeKv.Set("ATTACH_ORIGIN");
			auraKv.AddChild(effectAttachTypeKv);
			KeyValue targetTeamKv = new KeyValue("TargetTeam");
			targetTeamKv.Set("TARGET_TEAM_ENEMY");
			auraKv.AddChild(targetTeamKv);
			KeyValue auraRadiusKv = new KeyValue("AuraRadius");
			// The radius is written as text, so AuraModifier parses it the same way as a loaded
			// config.
			auraRadiusKv.Set(radius.ToString());
			auraKv.AddChild(auraRadiusKv);
			KeyValue durationKv = new KeyValue("Duration");
			durationKv.Set(duration.ToString());
			auraKv.AddChild(durationKv);
			KeyValue attributesKv = new KeyValue("Attributes");
			attributesKv.Set("MODIFIER_ATTRIBUTE_FIRE");
			auraKv.AddChild(attributesKv);
			// The thinker, not the original target, is the aura's target, so the aura stays
			// centred where the target stood at spawn time.
			AuraModifier aura = new AuraModifier(caster, thinker, "modifier_fire_aura_debuff", ability, auraKv);
			UnitSpawnMgr.Instance.InitThinker(thinker, aura, duration, null);
		}

		public FireAuraModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KeyValue config) : base(caster, target, name, ability, config)
		{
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
	}
}

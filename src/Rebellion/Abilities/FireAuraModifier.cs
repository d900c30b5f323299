using UnityEngine;
using KVLib;

namespace Rebellion.Abilities
{
	public class FireAuraModifier : Ability2
	{
		private UnityEngine.AudioSource audioSource;

		/// <summary>
		/// Spawns a thinker at the target's position hosting a one-second enemy-only fire
		/// AuraModifier; the Fire attribute sends ApplyAura into its fire debuff branch.
		/// </summary>
		public static void SpawnFireAura(Unit2 caster, Unit2 target, Ability3 ability, float radius = 0.8f)
		{
			float duration = 1f;
			Unit2 thinker = UnitSpawnMgr.Instance.CreateThinker(caster, target.GetController().transform.position);
			KeyValue keyValue = new KeyValue("modifier_fire_aura_debuff");
			KeyValue keyValue2 = new KeyValue("EffectName");
			keyValue2.Set("ability/HitFire");
			keyValue.AddChild(keyValue2);
			KeyValue keyValue3 = new KeyValue("EffectAttachType");
			keyValue3.Set("ATTACH_ORIGIN");
			keyValue.AddChild(keyValue3);
			KeyValue keyValue4 = new KeyValue("TargetTeam");
			keyValue4.Set("TARGET_TEAM_ENEMY");
			keyValue.AddChild(keyValue4);
			KeyValue keyValue5 = new KeyValue("AuraRadius");
			keyValue5.Set(radius.ToString());
			keyValue.AddChild(keyValue5);
			KeyValue keyValue6 = new KeyValue("Duration");
			keyValue6.Set(duration.ToString());
			keyValue.AddChild(keyValue6);
			KeyValue keyValue7 = new KeyValue("Attributes");
			keyValue7.Set("MODIFIER_ATTRIBUTE_FIRE");
			keyValue.AddChild(keyValue7);
			AuraModifier aura = new AuraModifier(caster, thinker, "modifier_fire_aura_debuff", ability, keyValue);
			// The thinker is given the same one-second duration as the aura.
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
			// Base removal runs before the sound stops; force is never passed on.
			base.Remove(false);
			if (audioSource)
			{
				audioSource.Stop();
			}
		}
	}
}

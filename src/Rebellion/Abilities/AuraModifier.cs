/*
 * Implements an aura modifier built from a key-value config. It creates or recycles a scene object
 * carrying an AuraController, gives itself to that controller, and keeps the object inactive until
 * Activate parents it under the affected unit at a vertical offset. ApplyAura and RemoveAura are
 * called for each target unit. Both first raise a marker event on every modifier of the aura's
 * holder, then filter the target by team, type and flag. Poison and fire auras reuse one elemental
 * debuff per target, extending it while the target is inside and trimming it to three seconds on
 * exit; other auras add a named modifier whose timer is paused inside and restarted on exit.
 */
using System.Collections.Generic;
using UnityEngine;
using KVLib;
using Utils;

namespace Rebellion.Abilities
{
	public class AuraModifier : Ability2
	{
		/// <summary>
		/// Name of the modifier that the non-elemental path adds to targets and looks up on them;
		/// read from the "Aura" key.
		/// </summary>
		private string auraModifierName;
		private float auraRadius;
		private string auraPrefab;
		private GameObject auraObject;
		private TargetFilter targetFilter;
		/// <summary>
		/// Per-tick damage given to newly created poison or fire debuffs; stays zero when the
		/// config has no "Damage" entry.
		/// </summary>
		private int damage;
		/// <summary>
		/// Local vertical offset of the aura object under the affected unit, applied in Activate.
		/// </summary>
		private float offsetY;
		public bool CollidesWithBullets;

		public float Radius
		{
			get { return auraRadius; }
		}

		public string AuraPrefab
		{
			get { return auraPrefab; }
		}

		public GameObject AuraObject
		{
			get { return auraObject; }
		}

		public AuraModifier(Unit2 caster, Unit2 target, string name, Ability3 ability, KeyValue config) : base(caster, target, name, ability, config)
		{
			// Filter parts default to None and become targetFilter only after the loop, so the
			// order of keys in the config does not matter.
			TargetTeam targetTeam = TargetTeam.None;
			UnitKind2 targetType = UnitKind2.None;
			TargetFlag targetFlag = TargetFlag.None;
			// Unlisted keys are ignored, and a repeated key overwrites the earlier value. With an
			// owning ability, AuraRadius and OffY go through its TryGetFloat; without one the
			// entry is parsed directly.
			foreach (KeyValue entry in config.Children)
			{
				switch (entry.Key)
				{
					case "Aura":
						auraModifierName = entry.Value;
						break;
					case "AuraRadius":
						if (ability == null)
						{
							auraRadius = entry.GetFloat();
						}
						else
						{
							ability.TryGetFloat(entry, ref auraRadius);
						}
						break;
					case "AuraPrefab":
						auraPrefab = entry.Value;
						break;
					case "TargetTeam":
						targetTeam = TargetResolver.ParseTeam(entry.Value);
						break;
					case "TargetType":
						targetType = TargetResolver.ParseTypes(entry.Value);
						break;
					case "TargetFlag":
						targetFlag = TargetResolver.ParseFlags(entry.Value);
						break;
					case "Damage":
						damage = entry.GetInt();
						break;
					case "CollisionBullet":
						CollidesWithBullets = TargetResolver.ParseBool(entry.Value);
						break;
					case "OffY":
						if (ability == null)
						{
							offsetY = entry.GetFloat();
						}
						else
						{
							ability.TryGetFloat(entry, ref offsetY);
						}

						break;
				}
			}

			AuraController auraController;
			// Without a prefab, a bare object named after the ability key gets a new
			// AuraController; a recycled prefab instance must already carry one, since it is
			// fetched with GetComponent rather than added.
			if (string.IsNullOrEmpty(auraPrefab))
			{
				auraObject = new GameObject();
				auraObject.name = AbilityKey;
				auraController = auraObject.AddComponent<AuraController>();
			}
			else
			{
				auraObject = AssetBundles.AssetBundleManager.GetRecycledGameObject(auraPrefab, true);
				auraController = auraObject.GetComponent<AuraController>();
			}

			// Only the two model attach modes attach the object here, and only when the target has
			// a ModelCmp; every other mode does nothing at this point.
			switch (EffectAttachType)
			{
				case AttachMode.PenetrateModel:
				{
					ModelCmp modelCmp = target.GetSceneComponent<ModelCmp>();
					if (modelCmp)
						modelCmp.AttachEffect(auraObject);
					break;
				}
				case AttachMode.FollowModelCenter:
				{
					ModelCmp modelCmp = target.GetSceneComponent<ModelCmp>();
					if (modelCmp)
						modelCmp.AttachBodyEffect(auraObject);
					break;
				}
			}
			// The controller receives this aura before the object is deactivated, and the object
			// stays inactive until Activate.
			auraController.SetAura(this);
			auraObject.SetActive(false);


			targetFilter = new TargetFilter(targetTeam, targetType, targetFlag, UnitKind2.None);
		}

		/// <summary>
		/// Returns true only when the target passes the filter, has a UnitModifierCmp and, for
		/// poison or fire, is not immune. MarkerVictor is raised on the holder's modifiers before
		/// any filtering, so it fires even for rejected or null targets; the pooled args are
		/// released right after.
		/// </summary>
		public bool ApplyAura(Unit2 target) {
			UnitModifierCmp holderModifierCmp = AffectedUnit.GetSceneComponent<UnitModifierCmp>();
			if (holderModifierCmp) {
				UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(target);
				holderModifierCmp.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerVictor, args));
				ObjectPool<UnitEventArgs>.Release(args);
			}

			if (target == null || !targetFilter.IsTargetType(CasterUnit, target)) return false;
			UnitModifierCmp targetModifierCmp = target.GetSceneComponent<UnitModifierCmp>();
			if (!targetModifierCmp) return false;
			if (Attributes == AbilityAttribute.Poison)
			{
				if (target.HasStatus(UnitState2.DamageImmue) || target.HasStatus(UnitState2.PoisonImmune) || target.HasStatus(UnitState2.AuraPoisonImmune)) return false;
				bool found = false;
				Ability2 poisonModifier = null;
				// Takes the first modifier with the poison attribute, whoever cast it, so this
				// method adds at most one poison debuff per target.
				foreach (Ability2 modifier in targetModifierCmp.GetModifiers())
				{
					if ((modifier.CurrentAttributes & AbilityAttribute.Poison) != AbilityAttribute.None)
					{
						found = true;
						poisonModifier = modifier;
						break;
					}
				}

				if (!found)
				{
					// The debuff level is the chapter index minus one. The duration covers what is
					// left of this aura plus three seconds: with Duration 10 and Elapsed 4, the
					// debuff lasts 9 seconds.
					poisonModifier = PoisonDebuff.Create(CasterUnit, target, ModifierSource, MapSystem.Instance2.ChapterIndex - 1, damage);
					poisonModifier.DurationSeconds = 3f + Duration - Elapsed;
					targetModifierCmp.AddModifier(poisonModifier);
					if (target.Kind == UnitKind2.Hero)
					{
						ModuleLocator.Get<CollectionManager>().TrackAction23();
					}
				}
				else if (poisonModifier.DurationSeconds > 0f)
				{
					// An existing timed debuff restarts with the same remaining-plus-three
					// duration; one whose duration is not positive is left unchanged.
					poisonModifier.ElapsedTime = 0f;
					poisonModifier.DurationSeconds = 3f + Duration - Elapsed;
				}

				// If the caster owns an ability named poison_times_duration, the debuff's duration
				// multiplier becomes 2, whether the debuff is new or existing.
				bool hasDoubleDuration = false;
				Ability3 durationAbility = null;
				if (CasterUnit != null)
				{
					AbilityCmp abilityCmp = CasterUnit.GetSceneComponent<AbilityCmp>();
					if (abilityCmp != null)
					{
						durationAbility = abilityCmp.GetAbilityByName("poison_times_duration");
					}
				}

				if (durationAbility != null)
				{
					hasDoubleDuration = true;
				}

				if (hasDoubleDuration)
				{
					poisonModifier.DurationMultiplier = 2f;
				}
			}
			else if (Attributes == AbilityAttribute.Fire)
			{
				// The fire path mirrors poison, using fire immunities, FireDebuffModifier and
				// fire_times_duration, but it records no hero-tracking action.
				if (target.HasStatus(UnitState2.DamageImmue) || target.HasStatus(UnitState2.FireImmune) || target.HasStatus(UnitState2.AuraFireImmune)) return false;
				bool found = false;
				Ability2 fireModifier = null;
				foreach (Ability2 modifier in targetModifierCmp.GetModifiers())
				{
					if ((modifier.CurrentAttributes & AbilityAttribute.Fire) != AbilityAttribute.None)
					{
						found = true;
						fireModifier = modifier;
						break;
					}
				}

				if (!found)
				{
					fireModifier = FireDebuffModifier.CreateFireDebuff(CasterUnit, target, ModifierSource, MapSystem.Instance2.ChapterIndex - 1, damage);
					fireModifier.DurationSeconds = 3f + Duration - Elapsed;
					targetModifierCmp.AddModifier(fireModifier);
				}
				else if (fireModifier.DurationSeconds > 0f)
				{
					fireModifier.ElapsedTime = 0f;
					fireModifier.DurationSeconds = 3f + Duration - Elapsed;
				}

				bool hasDoubleDuration = false;
				Ability3 durationAbility = null;
				if (CasterUnit != null)
				{
					AbilityCmp abilityCmp = CasterUnit.GetSceneComponent<AbilityCmp>();
					if (abilityCmp != null)
					{
						durationAbility = abilityCmp.GetAbilityByName("fire_times_duration");
					}
				}

				if (durationAbility != null)
				{
					hasDoubleDuration = true;
				}

				if (hasDoubleDuration)
				{
					fireModifier.DurationMultiplier = 2f;
				}
			}
			else
			{
				// Non-elemental auras add a new named modifier on every call. A timed modifier has
				// its timer stopped, so it lasts as long as the target stays inside.
				Ability2 newModifier = ModifierSource.CreateModifier(CasterUnit, target, auraModifierName);
				targetModifierCmp.AddModifier(newModifier);
				if (newModifier.DurationSeconds > 0f)
				{
					newModifier.StopDurationTimer();
				}
			}

			return true;
		}

		/// <summary>
		/// Counterpart of ApplyAura for a target leaving the aura. It raises MarkerWhiskey first
		/// and returns false for filtered, component-less or immune targets.
		/// </summary>
		public bool RemoveAura(Unit2 target) {
			UnitModifierCmp holderModifierCmp = AffectedUnit.GetSceneComponent<UnitModifierCmp>();
			if (holderModifierCmp) {
				UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(target);
				holderModifierCmp.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerWhiskey, args));
				ObjectPool<UnitEventArgs>.Release(args);
			}

			if (target == null || !targetFilter.IsTargetType(CasterUnit, target)) return false;
			UnitModifierCmp targetModifierCmp = target.GetSceneComponent<UnitModifierCmp>();
			if (!targetModifierCmp) return false;
			// Lookup by name, caster and source ability keeps changes to this aura's own instance;
			// only the non-elemental branch reads it.
			Ability2 namedModifier = targetModifierCmp.GetModifierByNameAndCasterAndAbility(auraModifierName, CasterUnit, ModifierSource);
			if (Attributes == AbilityAttribute.Poison)
			{
				if (target.HasStatus(UnitState2.DamageImmue) || target.HasStatus(UnitState2.PoisonImmune) || target.HasStatus(UnitState2.AuraPoisonImmune)) return false;
				// On exit the first poison debuff restarts with exactly three seconds, so it
				// lingers briefly instead of ending at once.
				foreach (Ability2 modifier in targetModifierCmp.GetModifiers())
				{
					if ((modifier.CurrentAttributes & AbilityAttribute.Poison) != AbilityAttribute.None)
					{
						modifier.ElapsedTime = 0f;
						modifier.DurationSeconds = 3f;
						break;
					}
				}
			}
			else if (Attributes == AbilityAttribute.Fire)
			{
				if (target.HasStatus(UnitState2.DamageImmue) || target.HasStatus(UnitState2.FireImmune) || target.HasStatus(UnitState2.AuraFireImmune)) return false;
				foreach (Ability2 modifier in targetModifierCmp.GetModifiers())
				{
					if ((modifier.CurrentAttributes & AbilityAttribute.Fire) != AbilityAttribute.None)
					{
						modifier.ElapsedTime = 0f;
						modifier.DurationSeconds = 3f;
						break;
					}
				}
			}
			else
			{
				if (namedModifier == null) return false;
				// A damage-immune target loses an untimed aura modifier but keeps a timed one, and
				// the call reports false in both cases.
				if (target.HasStatus(UnitState2.DamageImmue))
				{
					if (namedModifier.DurationSeconds <= 0f)
					{
						targetModifierCmp.RemoveModifierByNameAndAbilityAndCaster(auraModifierName, GetModifierHost(), CasterUnit);
					}

					return false;
				}

				// A timed modifier restarts its timer from zero so it runs out after the target
				// leaves; an untimed one is removed outright.
				if (namedModifier.DurationSeconds > 0f)
				{
					namedModifier.ElapsedTime = 0f;
					namedModifier.StartDurationTimer();
				}
				else
				{
					targetModifierCmp.RemoveModifierByNameAndAbilityAndCaster(auraModifierName, GetModifierHost(), CasterUnit);
				}
			}

			return true;
		}

		public override void Activate()
		{
			base.Activate();
			// The local position is set before SetParent with worldPositionStays false, so the
			// offset is kept as a local offset under the unit's controller transform.
			auraObject.transform.localPosition = new Vector3(0f, offsetY, 0f);
			auraObject.transform.SetParent(AffectedUnit.GetController().transform, false);
			auraObject.SetActive(true);
		}

		protected override void SpawnEffect()
		{
			base.SpawnEffect();
			if (SpawnedEffects == null) return;
			// Emitters are resized only for a positive radius. Each spawned effect that implements
			// IFireEmitter gets the aura radius.
			if (auraRadius <= 0f) return;
			foreach (BaseEffect baseEffect in SpawnedEffects)
			{
				IFireEmitter emitter = baseEffect as IFireEmitter;
				if (emitter != null)
				{
					emitter.SetRadius(auraRadius);
				}
			}
		}

		public override void Remove(bool force)
		{
			// The aura object is despawned before the base removal runs.
			TrashMan.despawn(auraObject);
			base.Remove(false);
		}
	}
}

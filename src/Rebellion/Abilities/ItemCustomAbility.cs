/*
 * Static handlers that abilities call with a KeyValue settings block, the AbilityBase that fired,
 * and a unit. Many of them read defaults and overrides from the Ability3 returned by
 * GetParamReader. They then fill a pooled list through TargetResolver.ResolveTargets with the
 * block's "Target" entry, act on each resolved unit, and release the list. State kept between
 * calls lives on that Ability3 through GetData and SetData, so paired handlers must use the same
 * keys. The Apply* status helpers credit a summon's owner, take the duration from that owner's
 * stats, and then either add a modifier or restart the running one. The orbit handlers share a
 * named child of "Model/Center" that holds a GhostKnife.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rebellion;
using Rebellion.Item;
using Spine.Unity;
using UnityEngine;
using Rebellion.Abilities;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Has no fields. Anything that must persist between calls is stored on the Ability3 from
    /// GetParamReader under a string key, and the paired handlers below read and write the same
    /// keys.
    /// </summary>
    public class ItemCustomAbility
    {
        public static void IncreaseLaserWidth(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
        }

        /// <summary>
        /// Spawns the unit named by the block's "Laser" entry on the caster's team at the caster's
        /// aim point, makes the caster its Owner, and starts it along the aim transform's right
        /// axis. The caster needs a ModelCmp and the spawned unit needs a BulletCmp; neither is
        /// checked.
        /// </summary>
        public static void ExtraLaser(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Unit2 caster = e.GetCasterUnit();
            ModelCmp modelCmp = caster.GetSceneComponent<ModelCmp>();
            string laserName = data["Laser"].Value;
            UnitController laser2 = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(laserName, 0, caster.Team, modelCmp.AimTransform.position);
            // Owner is set before StartMoveBullet, so the caster is already recorded as owner when
            // the projectile begins to move.
            laser2.Owner = caster;
            var bulletCmp = laser2.GetComponent<BulletCmp>();
            bulletCmp.StartMoveBullet(modelCmp.AimTransform.right);
            
        }
        /// <summary>
        /// Doubles the pending hit's "Damage" entry once for every resolved target whose health
        /// fraction is strictly above health_percent. Example: with health_percent 50, a target at
        /// 60 of 100 gives 0.6 &gt; 0.5, so Total 10 becomes 20, and a second such target would
        /// make it 40. With the default of 100 the fraction must exceed 1, so a target at full
        /// health is left alone.
        /// </summary>
        public static void DoubleDamageAboveHeath(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            // Does nothing when the event carries no last unit. This happens before a list is
            // taken from the pool, so nothing needs releasing.
            if (e.GetLastUnit() == null)
            {
                return;
            }
            
            Ability3 ability = e.GetParamReader();
            var healthPercent = 100;
            // health_percent stays at 100 when the ability defines no such special value.
            e.GetParamReader().TryGetSpecialInt("health_percent", ref healthPercent);
            // Pooled list. It must go back through ListPool.Release at the end, and the loop has
            // no early exit that would skip that.
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            
            //伤害信息
            foreach (var vtargetData in list)
            {
                Health2 health = vtargetData.TargetUnit.FindComponent<Health2>();
                if (health != null)
                {
                    // Max is cast to float so the ratio is computed in floating point. With a Max
                    // of 0, a positive Current gives infinity, which passes the test, and a
                    // Current of 0 gives NaN, which fails it. The "Damage" entry must be a
                    // DamageInfo, because it is dereferenced directly.
                    if (health.Current / (float)health.Max > healthPercent/100f)
                    {
                        (e.Modifiers.Get("Damage") as DamageInfo).Total *= 2;
                    }
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Kills outright, through DeathComponent.Die, each resolved target whose health fraction
        /// is strictly below health_percent, with kill_chance percent odds per target. Example:
        /// health_percent 30 and kill_chance 25 give a target at 20 of 100 (0.2 &lt; 0.3) a 25 in
        /// 100 chance. kill_chance defaults to 0, so nothing dies unless the ability sets it.
        /// </summary>
        public static void KillInstant(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Ability3 ability = e.GetParamReader();
            var healthPercent = 100;
            var chance = 0;
            e.GetParamReader().TryGetSpecialInt("health_percent", ref healthPercent);
            e.GetParamReader().TryGetSpecialInt("kill_chance", ref chance);

            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);


            //伤害信息
            foreach (var vtargetData in list)
            {
                Health2 health = vtargetData.TargetUnit.FindComponent<Health2>();
                if (health != null)
                {
                    if (health.Current / (float)health.Max < healthPercent/100f)
                    {
                        // Random.Range with int arguments excludes the upper bound, so this rolls
                        // 1 to 100. A chance of 0 never kills and a chance of 100 or more always
                        // does.
                        if (UnityEngine.Random.Range(1, 101) <= chance)
                        {
                            // Die is called with two nulls and true. The target must have a
                            // DeathComponent; this is not checked.
                            vtargetData.TargetUnit.GetSceneComponent<DeathComponent>().Die(null,null,true);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Pushes each resolved target that is not IsActive directly away from the aux unit's
        /// controller by Distance (default 4). It also plays the hurt animation when the mover
        /// carries a ModelSpineCmp.
        /// </summary>
        public static void ExplosionKnockBack(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            // The push origin is the aux unit, not the caster. GetAuxUnit must return a unit that
            // has a controller.
            var owner = e.GetAuxUnit().GetController();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            float distance = 4;
            // Distance and Duration are looked up through the block's keys with TryGetFloat,
            // keeping 4 and 0.3 when the keys are absent.
            e.GetParamReader().TryGetFloat(data["Distance"], ref distance);
            float duration = 0.3f;
            e.GetParamReader().TryGetFloat(data["Duration"], ref duration);
            foreach (var vtargetData in list)
            {
                // Only units whose IsActive is false are pushed. Active ones are skipped entirely,
                // including the animation.
                if (!vtargetData.TargetUnit.IsActive)
                {
                    MovementCmp movementCmp = vtargetData.TargetUnit.GetSceneComponent<MovementCmp>();
                    if (movementCmp)
                    {
                        // The offset is normalised as a Vector3 before the z part is dropped on
                        // assignment to Vector2. A target at the owner's exact position yields a
                        // zero vector, so Knockback gets no direction.
                        Vector2 direction = (vtargetData.TargetUnit.GetController().transform.position - owner.transform.position).normalized;
                        movementCmp.Knockback(direction, distance, true);
                        
                        // GetComponent here searches only the MovementCmp's own GameObject, so a
                        // ModelSpineCmp on a child object is not found.
                        var modelSpineCmp = movementCmp.GetComponent<ModelSpineCmp>();
                        if (modelSpineCmp)
                        {
                            modelSpineCmp.PlayHurtAnimation(true);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Uses the same target filter as ExplosionKnockBack but only plays the hurt animation.
        /// Here the ModelSpineCmp is looked up through GetSceneComponent on the unit.
        /// </summary>
        public static void HurtTargetsAnimation(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            var owner = e.GetAuxUnit().GetController();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var vtargetData in list)
            {
                if (!vtargetData.TargetUnit.IsActive)
                {
                    ModelSpineCmp modelSpineCmp = vtargetData.TargetUnit.GetSceneComponent<ModelSpineCmp>();
                    if (modelSpineCmp)
                    {
                        modelSpineCmp.PlayHurtAnimation(true);
                    }
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Picks fire, ice or poison with equal odds and applies it through the matching
        /// Add*Debuff. Each of those resolves targets itself from the same block.
        /// </summary>
        public static void RandomBuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            // Integer Random.Range excludes 3, so mul is 0, 1 or 2, and the switch covers every
            // outcome.
            int mul = UnityEngine.Random.Range(0, 3);
            switch (mul)
            {
                case 0:
                    AddFireDebuff(data, e, target);
                    break;
                case 1:
                    // AddIceDebuff passes refreshDuration true to ApplyIce.
                    AddIceDebuff(data, e, target);
                    break;
                case 2:
                    AddPoisonDebuff(data, e, target);
                    break;
            }
        }
        /// <summary>
        /// Applies poison to each resolved target, with the caster as source and this ability's
        /// parameters.
        /// </summary>
        public static void AddPoisonDebuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var v in list)
            {
                ApplyPoison(v.TargetUnit, e.GetCasterUnit(), e.GetParamReader());
            }

            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds a poison modifier to target, or restarts the one it already has. The steps run in
        /// order: the target needs a UnitModifierCmp and no PoisonImmune status, the source is
        /// redirected to its Owner when it is not itself a hero or a creep, and that source must
        /// carry SecondaryStats, whose Scale is the duration. source must not be null, because its
        /// Team is read before any null check.
        /// </summary>
        public static void ApplyPoison(Unit2 target, Unit2 source = null,
            Ability3 ability = null)
        {
            UnitModifierCmp modifierCmp = target.GetSceneComponent<UnitModifierCmp>();
            if (modifierCmp == null)
            {
                return;
            }

            // PoisonImmune targets return before any source lookup, so immunity takes precedence
            // over every source status.
            if (target.HasStatus(UnitState2.PoisonImmune))
            {
                return;
            }

            bool contains = false;
            Ability2 currentModifier = null;

            // A hero-team unit that is not of kind Hero credits its Owner. The call does nothing
            // when there is no owner.
            if (source.Team == UnitKind.Hero && source.Kind != UnitKind2.Hero)
            {
                source = source.Owner;
                if (source == null)
                    return;
            }

            // This check runs after the hero check, on the possibly replaced source. Creep-team
            // units other than the Creep and BossOrgan kinds credit their Owner, so a BossOrgan
            // keeps its own stats here.
            if (source.Team == UnitKind.Creep && source.Kind != UnitKind2.Creep &&
                source.Kind != UnitKind2.BossOrgan)
            {
                source = source.Owner;
                if (source == null)
                    return;
            }

            // The poison duration comes from this component's Scale on the credited source, not on
            // the unit that landed the hit.
            SecondaryStats poisonProperty = source.FindComponent<SecondaryStats>();

            // A missing SecondaryStats is logged as an error, and no poison is applied or
            // refreshed.
            if (poisonProperty == null)
            {
                Debug.LogError("no has PoisonProperty");
                return;
            }


            // Takes the first modifier whose CurrentAttributes include Poison and stops, so at
            // most one poison modifier is refreshed per call.
            foreach (var modifier in modifierCmp.GetModifiers())
            {
                if ((modifier.CurrentAttributes & AbilityAttribute.Poison) != 0)
                {
                    contains = true;
                    currentModifier = modifier;
                    break;
                }
            }


            if (!contains)
            {
                // The chapter argument is ChapterIndex - 1, so chapter 1 passes 0.
                var poisonModifier =
                    PoisonDebuff.Create(source, target, ability,
                        MapSystem.Instance2.ChapterIndex - 1, 0);
                // PoisonMaster replaces the stat-based duration with 100000000 seconds. Otherwise
                // Scale from SecondaryStats is used.
                if (source.HasStatus(UnitState2.PoisonMaster))
                {
                    poisonModifier.DurationSeconds = 100000000;
                }
                else
                {
                    poisonModifier.DurationSeconds = poisonProperty.Scale;
                }

                // DurationMultiplier is set before AddModifier here, while ApplyFire sets it
                // after.
                if (source.HasStatus(UnitState2.PoisonDoubleDuration))
                {
                    poisonModifier.DurationMultiplier = 2;
                }
                modifierCmp.AddModifier(poisonModifier);
                // TrackAction23 fires only when a hero gets a new poison modifier, not when an
                // existing one is refreshed.
                if (target.Kind == UnitKind2.Hero)
                {
                    ModuleLocator.Get<CollectionManager>().TrackAction23();
                }
            }
            else
            {
                // Refresh path. Resetting ElapsedTime restarts the running modifier's clock, and a
                // modifier with DurationSeconds of 0 or less is left as it is. The master and
                // double-duration statuses are not re-applied here.
                if (currentModifier.DurationSeconds > 0)
                {
                    currentModifier.ElapsedTime = 0f;
                }
            }
        }

        /// <summary>
        /// Same as AddPoisonDebuff but through ApplyFire with infect false. ApplyFire may still
        /// turn infect on from the source's stats.
        /// </summary>
        public static void AddFireDebuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var v in list)
            {
                ApplyFire(v.TargetUnit, e.GetCasterUnit(), e.GetParamReader(), false);
            }

            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds or refreshes a fire modifier, with an infecting variant. Duration is
        /// PrimaryStats.Scale, and a positive PrimaryStats.Offset turns infect on. An existing
        /// plain fire hit by an infecting call is replaced by a new infecting modifier; every other
        /// repeat only restarts the clock. source must not be null, because its Team is read
        /// without a guard.
        /// </summary>
        public static void ApplyFire(Unit2 target, Unit2 source = null,
            Ability3 ability = null, bool infect = false)
        {
            UnitModifierCmp modifierCmp = target.GetSceneComponent<UnitModifierCmp>();
            if (modifierCmp == null)
            {
                return;
            }

            // FireImmune targets return before the source is examined.
            if (target.HasStatus(UnitState2.FireImmune))
            {
                return;
            }

            bool contains = false;
            bool isInfectFire = false;
            Ability2 currentModifier = null;
            //设置目标以输出魂怪对英雄的伤害
            if (source.Team == UnitKind.Hero && source.Kind != UnitKind2.Hero)
            {
                source = source.Owner;
                if (source == null)
                    return;
            }

            // Creep-side rerouting here has no BossOrgan exception, so a BossOrgan source on the
            // creep team credits its Owner.
            if (source.Team == UnitKind.Creep && source.Kind != UnitKind2.Creep)
            {
                source = source.Owner;
                if (source == null)
                    return;
            }

            // PrimaryStats supplies both the duration (Scale) and whether the source infects
            // (Offset above 0).
            PrimaryStats fireProperty = source.FindComponent<PrimaryStats>();

            if (fireProperty == null)
            {
                Debug.LogError("no has FireProperty");
                return;
            }

            // A caller's true is kept, and a caller's false is upgraded when the source's Offset
            // is positive. Example: AddFireDebuff with a source whose Offset is 2 behaves like
            // AddInfectFireDebuff.
            if (!infect)
            {
                infect = fireProperty.Offset > 0;
            }

            // Records the first fire modifier and whether it also carries InfectFire. That flag
            // decides between refreshing and replacing below.
            foreach (var modifier in modifierCmp.GetModifiers())
            {
                if ((modifier.CurrentAttributes & AbilityAttribute.Fire) != 0)
                {
                    contains = true;
                    currentModifier = modifier;
                    if ((modifier.CurrentAttributes & AbilityAttribute.InfectFire) != 0)
                    {
                        isInfectFire = true;
                    }
                    break;
                }
            }


            if (!contains)
            {
                // A first-time fire is created with 1 as its fifth argument, while the replacement
                // below uses 20.
                var fireModifier =
                    FireDebuffModifier.CreateFireDebuff(source, target, ability,
                        MapSystem.Instance2.ChapterIndex - 1, 1, infect);
                fireModifier.DurationSeconds = fireProperty.Scale;
                modifierCmp.AddModifier(fireModifier);
                // DurationMultiplier is assigned after AddModifier, on the object that was just
                // added.
                if (source.HasStatus(UnitState2.FireDoubleDuration))
                {
                    fireModifier.DurationMultiplier = 2;
                }
            }
            else
            {
                // For a target already burning: an infect request on an infecting fire refreshes
                // it, and an infect request on a plain fire removes it and adds an infecting one.
                // A non-infect request on either kind only refreshes, so an infecting fire stays
                // infecting.
                if (infect)
                {
                    if (isInfectFire)
                    {
                        if (currentModifier.DurationSeconds > 0)
                        {
                            currentModifier.ElapsedTime = 0f;
                        }
                    }
                    else
                    {
                        // The old modifier is removed before the new one is added, so this path
                        // never leaves two fire modifiers on the target.
                        modifierCmp.RemoveModifier(currentModifier);
                        var fireModifier =
                            FireDebuffModifier.CreateFireDebuff(source, target, ability,
                                MapSystem.Instance2.ChapterIndex - 1, 20, infect);
                        fireModifier.DurationSeconds = fireProperty.Scale;
                        modifierCmp.AddModifier(fireModifier);
                        if (source.HasStatus(UnitState2.FireDoubleDuration))
                        {
                            fireModifier.DurationMultiplier = 2;
                        }
                    }
                }
                else
                {
                    if (currentModifier.DurationSeconds > 0)
                    {
                        currentModifier.ElapsedTime = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Forces the infecting variant for every resolved target, regardless of the source's
        /// stats.
        /// </summary>
        public static void AddInfectFireDebuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var v in list)
            {
                ApplyFire(v.TargetUnit, e.GetCasterUnit(), e.GetParamReader(), true);
            }

            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Applies ice with refreshDuration true. New targets are frozen, and already-iced ones are
        /// refreshed or, with a deep-freeze source, broken.
        /// </summary>
        public static void AddIceDebuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var v in list)
            {
                ApplyIce(v.TargetUnit, e.GetCasterUnit(), e.GetParamReader(), true);
            }

            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Applies slow to each resolved target, with the caster as source.
        /// </summary>
        public static void AddSlowDebuff(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], e.GetParamReader(), e, target);
            foreach (var v in list)
            {
                ApplySlow(v.TargetUnit, e.GetCasterUnit(), e.GetParamReader());
            }

            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds or refreshes an ice modifier, or breaks an existing one. With refreshDuration false
        /// it neither creates nor refreshes, so only the break can happen. A null source returns
        /// early, and rerouting uses else-if, so at most one Owner hop is taken.
        /// </summary>
        public static void ApplyIce(Unit2 target, Unit2 source = null,
            Ability3 ability = null, bool refreshDuration = true)
        {
            UnitModifierCmp modifierCmp = target.GetSceneComponent<UnitModifierCmp>();
            if (modifierCmp == null)
            {
                return;
            }

            if (target.HasStatus(UnitState2.IceImmune))
            {
                return;
            }


            bool contains = false;
            bool isDeepFreezing = false;
            Ability2 currentModifier = null;
            if (source == null)
            {
                return;
            }

            // Hero-team non-heroes and creep-team non-creeps credit their Owner. The second test
            // is skipped when the first one matched.
            if (source.Team == UnitKind.Hero && source.Kind != UnitKind2.Hero)
            {
                source = source.Owner;
            }
            else if (source.Team == UnitKind.Creep &&
                     source.Kind != UnitKind2.Creep)
            {
                source = source.Owner;
            }

            if (source == null)
            {
                return;
            }

            // ExtendedStats gives the duration through Scale and enables deep freeze through Level
            // above 0.
            ExtendedStats iceProperty = source.FindComponent<ExtendedStats>();

            if (iceProperty == null)
            {
                return;
            }


            // There is no break, so currentModifier ends as the last ice modifier in the list.
            // isDeepFreezing depends only on the source's Level, so it is set whenever any ice is
            // present.
            foreach (var modifier in modifierCmp.GetModifiers())
            {
                if ((modifier.CurrentAttributes & AbilityAttribute.Ice) != 0)
                {
                    contains = true;
                    currentModifier = modifier;
                    if (iceProperty.Level > 0) //有冰冻
                    {
                        isDeepFreezing = true;
                    }
                }
            }


            // A target without ice gets a new ice modifier only when refreshDuration is true.
            if (!contains)
            {
                if (refreshDuration)
                {
                    var iceModifier = IceDebuffModifier.CreateIceDebuff(source, target, ability);
                    iceModifier.DurationSeconds = iceProperty.Scale;
                    modifierCmp.AddModifier(iceModifier);
                }
            }
            else
            {
                // Deep freeze: an ice hit on an already-iced target from a source with Level above
                // 0 removes the ice and plays a shatter effect instead of re-freezing. Example:
                // hit one freezes, hit two shatters, hit three freezes again.
                if (isDeepFreezing) //深度冰冻
                {
                    modifierCmp.RemoveModifier(currentModifier);
                    string fxres = "ability/IceBreak";
                    float delay = 0.6f;
                    // The prefab is loaded on each shatter, and the instance is spawned through
                    // TrashMan at the origin before being positioned below.
                    GameObject fxObj = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(fxres);
                    UnitController unitCmp = target.GetController();
                    GameObject go = TrashMan.spawn(fxObj, Vector2.zero, fxObj.transform.rotation);
                    ModelCmp modelCmp = unitCmp.GetComponent<ModelCmp>();
                    // With a ModelCmp, the effect sits at the model's Center and is attached
                    // through AttachEffect. Without one, it is parented to the unit's root at the
                    // unit's position.
                    if (modelCmp)
                    {
                        go.transform.position = modelCmp.Center;
                        modelCmp.AttachEffect(go);
                    }
                    else
                    {
                        go.transform.position = unitCmp.transform.position;
                        go.transform.SetParent(unitCmp.transform);
                    }

                    // delay is the constant 0.6, so a BaseEffect plays with AutoStop off and 0.6
                    // as Play's second argument. The AutoStop-on branch with -1 is taken only when
                    // delay is 0 or less.
                    var effect = go.GetComponent<BaseEffect>();
                    if (effect)
                    {
                        effect.Recycled = true;
                        effect.SetAttachedUnit(target);
                        if (delay > 0)
                        {
                            effect.AutoStop = false;
                            effect.Play(false, delay);
                        }
                        else
                        {
                            effect.AutoStop = true;
                            effect.Play(false, -1);
                        }
                    }
                    else
                    {
                        // Without a BaseEffect, the object is despawned back to TrashMan after the
                        // 0.6-second delay.
                        if (delay > 0)
                        {
                            TrashMan.despawnAfterDelay(go, delay);
                        }
                    }
                }
                else if (refreshDuration && currentModifier.DurationSeconds > 0)
                {
                    currentModifier.ElapsedTime = 0f;
                }
            }
        }

        /// <summary>
        /// Adds a slow modifier lasting the credited source's ReserveStats.Scale, or restarts the
        /// existing one. A null source, or one left without an Owner after rerouting, returns
        /// early. With several slow modifiers present, the loop keeps the last one found.
        /// </summary>
        public static void ApplySlow(Unit2 target, Unit2 source = null,
            Ability3 ability = null)
        {
            UnitModifierCmp modifierCmp = target.GetSceneComponent<UnitModifierCmp>();
            if (modifierCmp == null)
            {
                return;
            }

            bool contains = false;
            Ability2 currentModifier = null;
            if (source == null)
            {
                return;
            }

            if (source.Team == UnitKind.Hero && source.Kind != UnitKind2.Hero)
            {
                source = source.Owner;
            }
            else if (source.Team == UnitKind.Creep &&
                     source.Kind != UnitKind2.Creep)
            {
                source = source.Owner;
            }

            if (source == null)
            {
                return;
            }

            ReserveStats slowProperty = source.FindComponent<ReserveStats>();
            if (slowProperty == null)
            {
                return;
            }


            foreach (var modifier in modifierCmp.GetModifiers())
            {
                if ((modifier.CurrentAttributes & AbilityAttribute.Slow) != 0)
                {
                    contains = true;
                    currentModifier = modifier;
                }
            }


            if (contains)
            {
                if (currentModifier.DurationSeconds > 0)
                {
                    currentModifier.ElapsedTime = 0f;
                }
            }
            else
            {
                var slowModifier = SlowDebuffModifier.CreateSlowDebuff(source, target, ability);
                slowModifier.DurationSeconds = slowProperty.Scale;
                modifierCmp.AddModifier(slowModifier);
            }
        }

        /// <summary>
        /// Same pattern as ApplySlow, with StunStats.Scale as the duration and StunDebuff.Create
        /// for new stuns. When a stun modifier already exists it is only re-timed, and no second
        /// one is added.
        /// </summary>
        public static void ApplyStun(Unit2 target, Unit2 source = null,
            Ability3 ability = null)
        {
            UnitModifierCmp modifierCmp = target.GetSceneComponent<UnitModifierCmp>();
            if (modifierCmp == null)
            {
                return;
            }

            bool contains = false;
            Ability2 currentModifier = null;
            if (source == null)
            {
                return;
            }

            if (source.Team == UnitKind.Hero && source.Kind != UnitKind2.Hero)
            {
                source = source.Owner;
            }
            else if (source.Team == UnitKind.Creep &&
                     source.Kind != UnitKind2.Creep)
            {
                source = source.Owner;
            }

            if (source == null)
            {
                return;
            }

            StunStats stunProperty = source.FindComponent<StunStats>();
            if (stunProperty == null)
            {
                return;
            }


            foreach (var modifier in modifierCmp.GetModifiers())
            {
                if ((modifier.CurrentAttributes & AbilityAttribute.Stun) != 0)
                {
                    contains = true;
                    currentModifier = modifier;
                }
            }


            if (contains)
            {
                if (currentModifier.DurationSeconds > 0)
                {
                    currentModifier.ElapsedTime = 0f;
                }
            }
            else
            {
                var stunModifier = StunDebuff.Create(source, target, ability);
                stunModifier.DurationSeconds = stunProperty.Scale;
                modifierCmp.AddModifier(stunModifier);
            }
        }

        /// <summary>
        /// Scales the pending hit's "Damage" Total by damage_bonus_percent / 100 for each resolved
        /// target whose CombinedAttributes include Ice. Example: 150 turns Total 10 into 15, and a
        /// second icy target turns it into (int)(15 * 1.5) = 22. The default of 100 leaves Total
        /// unchanged.
        /// </summary>
        public static void IceBonusDamage(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("damage_bonus_percent", ref pct);
            // The integer percent becomes a float factor here. The (int) cast below truncates
            // toward zero.
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Ice;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                // Targets without a UnitModifierCmp carry no modifiers to test and are skipped.
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;
                    {
                        if (modifierEntry != null)
                            modifierEntry.Total = (int) (modifierEntry.Total * pctFloat);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Instead of raising Total, deals a separate Poison-kind hit to each poisoned target. The
        /// hit is sized at damage_bonus_percent of the current Total and keeps its crit flag.
        /// Example: Total 20 and 50 give an extra hit of 10. The target must have a HurtHealthCmp,
        /// and the attacker passed is ability.GetCaster().
        /// </summary>
        public static void PoisonBonusDamage(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("damage_bonus_percent", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Poison;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;
                    {
                        if (modifierEntry != null)
                        {
                            // The new DamageInfo also passes 0 and true alongside the amount, crit
                            // flag and kind. The original "Damage" entry is left untouched.
                            vtargetData.TargetUnit.GetSceneComponent<HurtHealthCmp>().TakeDamage(ability.GetCaster(),
                                new DamageInfo(
                                    (int)(modifierEntry.Total * pctFloat),
                                    0,
                                    modifierEntry.IsCrit,
                                    DamageKind.Poison,
                                    true)
                            );
                        }
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }
        /// <summary>
        /// Sets DurationMultiplier on the first Poison modifier of each poisoned target to
        /// poison_duration_times_pct / 100, replacing rather than multiplying it. Example: 300
        /// gives 3, replacing a 2 from PoisonDoubleDuration; the default of 100 resets it to 1.
        /// </summary>
        public static void PoisonTimesDuration(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("poison_duration_times_pct", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Poison;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    // Only the first matching modifier is changed, and later poison modifiers keep
                    // their multiplier.
                    foreach (var modifier in unitModifierCmp.GetModifiers())
                    {
                        if ((modifier.CurrentAttributes & AbilityAttribute.Poison) != 0)
                        {
                            modifier.DurationMultiplier = pctFloat;
                            break;
                        }
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }
        /// <summary>
        /// Fire counterpart of PoisonTimesDuration. It reads fire_duration_times_pct and writes the
        /// first Fire modifier's DurationMultiplier.
        /// </summary>
        public static void FireTimesDuration(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("fire_duration_times_pct", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Fire;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    foreach (var modifier in unitModifierCmp.GetModifiers())
                    {
                        if ((modifier.CurrentAttributes & AbilityAttribute.Fire) != 0)
                        {
                            modifier.DurationMultiplier = pctFloat;
                            break;
                        }
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// Same scaling as IceBonusDamage, but a target qualifies if it has any of Fire, Ice or
        /// Poison. The mask is tested with a single AND, so one matching bit is enough.
        /// </summary>
        public static void HazardBuffBonusDamage(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("damage_bonus_percent", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Fire | AbilityAttribute.Ice | AbilityAttribute.Poison;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;
                    {
                        if (modifierEntry != null)
                            modifierEntry.Total = (int) (modifierEntry.Total * pctFloat);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }
        /// <summary>
        /// Same Total scaling against poisoned targets as the bonus handlers above, reading the
        /// percent from the special value "pct".
        /// </summary>
        public static void CreepPoisonBonusDamage(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("pct", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Poison;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;
                    {
                        if (modifierEntry != null)
                            modifierEntry.Total = (int) (modifierEntry.Total * pctFloat);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }
        /// <summary>
        /// Identical to CreepPoisonBonusDamage except that the percent key is "damage_bonus_pct".
        /// </summary>
        public static void CreepPoisonBonusDamage2(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 100;
            e.GetParamReader().TryGetSpecialInt("damage_bonus_pct", ref pct);
            var pctFloat = pct / 100f;
            var targetType = AbilityAttribute.Poison;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                if ((unitModifierCmp.CombinedAttributes & targetType) != 0)
                {
                    var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;
                    {
                        if (modifierEntry != null)
                            modifierEntry.Total = (int) (modifierEntry.Total * pctFloat);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Copies the caster's slot-0 weapon Damage into the unit argument's Damage2 value. The
        /// caster needs a WeaponCmp with a weapon in slot 0 and the unit needs a Damage2; none of
        /// these is checked.
        /// </summary>
        public static void SetUnitAttackAsWeapon(KVLib.KeyValue data,
            AbilityBase e, Unit2 t)
        {
            WeaponItem weapon = e.GetCasterUnit().GetSceneComponent<WeaponCmp>().GetWeapon(0);
            t.FindComponent<Damage2>().Value = weapon.Damage;
        }

        //每攻击NUM金币 转化 一次伤害
        public static void ConvertGoldToAttack(KVLib.KeyValue data, AbilityBase e,
            Unit2 t)
        {
            // Adds to the caster a modifier_attack_on_gold_buff whose Damage Bonus is the caster's
            // gold divided by gold_per_attack. Example: 300 gold at 100 per attack gives a bonus
            // of 3. gold_per_attack starts at 0, so the ability is expected to define it.
            var caster = e.GetCasterUnit();
            GoldStat gold = caster.FindComponent<GoldStat>();

            var modifier = e.GetParamReader()
                .CreateModifier(caster, caster,
                    "modifier_attack_on_gold_buff");

            var goldPerAttack = 0;
            e.GetParamReader().TryGetSpecialInt("gold_per_attack", ref goldPerAttack);
            var damageBonus = gold.Value / goldPerAttack;
            modifier.SetProperty(StatType.Damage, AbilityOperation.Bonus, damageBonus.ToString());
            // The bonus text reflects the gold held at the moment of this call. Later gold changes
            // reach it only through another call.
            caster.GetSceneComponent<UnitModifierCmp>().AddModifier(modifier);
        }

        /// <summary>
        /// Gives modifier_bullet_explosion_buff to each resolved target whose controller localScale
        /// equals (1, 1, 1). Unity's Vector3 equality is approximate, so tiny float drift still
        /// counts as equal. The target is both the source and the owner of the buff.
        /// </summary>
        public static void CheckChargeBulletExplosion(KVLib.KeyValue data, AbilityBase e,
            Unit2 t)
        {
            var ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            foreach (var vtargetData in list)
            {
                if (vtargetData.TargetUnit.GetController().transform.localScale == Vector3.one)
                {
                    var buffModifier =
                        ability
                            .CreateModifier(vtargetData.TargetUnit,
                                vtargetData.TargetUnit, "modifier_bullet_explosion_buff");
                    vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>().AddModifier(buffModifier);
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Sets FireCmp.Rotatable from the block's "Rotatable" flag on the weapon objects in caster
        /// slots 0 to 4, found through InstanceIdRegistry by InstanceId. Empty slots are skipped,
        /// and each filled slot's object must have a FireCmp.
        /// </summary>
        public static void SetFireCmpRotatable(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Unit2 caster = e.GetCasterUnit();
            bool rotatable = data["Rotatable"].GetBool();
            WeaponCmp weaponCmp = caster.GetSceneComponent<WeaponCmp>();
            if (weaponCmp)
            {
                for (int i = 0; i < 5; i++)
                {
                    WeaponItem weapon = weaponCmp.GetWeapon(i);
                    if (weapon != null)
                    {
                        Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId).GetComponent<FireCmp>().Rotatable = rotatable;
                    }
                }
            }
        }


        //接触伤害
        public static void ContactWithEnemy(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            // Per-target cooldown for contact damage. Last damage times are kept by the target's
            // Rank in a dictionary stored on the ability under "ContactWithEnemyDic". A first
            // contact only records the time. Later contacts deal damage (default 0) when more than
            // litmitTime seconds (default 1) have passed since the recorded time, which moves only
            // when damage is dealt. Example: a touch at 10 is recorded, a touch at 10.5 is
            // ignored, and a touch at 11.2 damages and records 11.2.
            var caster = e.GetCasterUnit();
            var ability = e.GetParamReader();
            var litmitTime = 1f;
            ability.TryGetSpecialFloat("litmitTime", ref litmitTime);
            var damageValue = 0;
            ability.TryGetSpecialInt("damage", ref damageValue);
            Dictionary<int, float> lastContactTimes = new Dictionary<int, float>();
            // The stored dictionary is reused by reference, so the writes below update it without
            // another SetData.
            object storedTimes = ability.GetData("ContactWithEnemyDic");
            if (storedTimes != null)
                lastContactTimes = storedTimes as Dictionary<int, float>;
            else
                ability.SetData("ContactWithEnemyDic", lastContactTimes);
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            foreach (var vtargetData in list)
            {
                //接触伤害 有冷却
                bool isDamage = false;
                // Times are keyed by Rank, so two targets sharing a Rank share one cooldown.
                if (lastContactTimes.ContainsKey(vtargetData.TargetUnit.Rank))
                {
                    float lastTime = lastContactTimes[vtargetData.TargetUnit.Rank];
                    if ((Time.time - lastTime) > litmitTime)
                    {
                        lastContactTimes[vtargetData.TargetUnit.Rank] = Time.time;
                        isDamage = true;
                    }
                }
                else
                {
                    isDamage = false;
                    lastContactTimes[vtargetData.TargetUnit.Rank] = Time.time;
                }

                if (isDamage)
                {
                    // The hit uses the flat "damage" special, DamageKind.Normal and a crit flag of
                    // true. Targets without a HurtHealthCmp are skipped, but their time stamp has
                    // already moved.
                    HurtHealthCmp damageCmp = vtargetData.TargetUnit.GetSceneComponent<HurtHealthCmp>();
                    if (damageCmp != null)
                    {
                        //造成伤害
                        damageCmp.TakeDamage(e.GetCasterUnit(),
                            new DamageInfo(damageValue, 0, true, DamageKind.Normal, true));
                    }
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }


        /// <summary>
        /// Counts calls on the ability under "stealLifeAfterKillFailCount". Once the count reaches
        /// maxFail (default 33), it heals the caster by "health" (default 1) and starts over.
        /// Example with maxFail 3: calls one to three raise the count to 3, and the fourth heals
        /// and resets it to 0, so healing comes every maxFail + 1 calls.
        /// </summary>
        public static void StealLifeAfterKillFail(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Unit2 caster = e.GetCasterUnit();
            Ability3 ability = e.GetParamReader();
            int failCount = 0;
            object decCount = ability.GetData("stealLifeAfterKillFailCount");
            // The stored value is unboxed as int, so this key must only ever hold an int.
            if (decCount != null)
                failCount = (int) decCount;

            int maxFail = 33;
            ability.TryGetSpecialInt("maxFail", ref maxFail);
            if (failCount >= maxFail)
            {
                failCount = 0;
                int gain = 1;
                ability.TryGetSpecialInt("health", ref gain);
                HealthCmp heroHealthCmp = caster.GetSceneComponent<HealthCmp>();
                if (heroHealthCmp != null)
                {
                    // Heal needs a HealthCmp on the caster. Without one, the count still resets.
                    heroHealthCmp.Heal(gain, true);
                }
            }
            else
            {
                failCount++;
            }

            // Written back on every call, including the reset to 0.
            ability.SetData("stealLifeAfterKillFailCount", failCount);
        }

        /// <summary>
        /// Resets the counter that StealLifeAfterKillFail keeps, under the same key.
        /// </summary>
        public static void StealLifeAfterKillSucc(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Unit2 caster = e.GetCasterUnit();
            Ability3 ability = e.GetParamReader();
            int failCount = 0;
            ability.SetData("stealLifeAfterKillFailCount", failCount);
        }

        /// <summary>
        /// Acts only when exactly one target resolves. It makes that unit follow the caster's
        /// transform, registers it as an electron on the caster's AtomicOrbitalFollow, and removes
        /// it again when it dies. It then raises MarkerEcho on each of the caster's modifiers with
        /// that unit.
        /// </summary>
        public static void UAVFollowDistance(KVLib.KeyValue data, AbilityBase e,
            Unit2 t)
        {
            Unit2 caster = e.GetCasterUnit();
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            // Zero or several resolved targets do nothing, though the list is still released.
            if (list.Count == 1)
            {
                // Both components are added on first use and reused on later calls.
                var atomicOrbitalFollowCmp = caster.GetOrAddSceneComponent<AtomicOrbitalFollow>();
                AbilityTarget enemyHero = list[0];
                FollowTargetDistance followCmp = enemyHero.TargetUnit.GetOrAddSceneComponent<FollowTargetDistance>();
                followCmp.Target = caster.GetController().transform;
                
                atomicOrbitalFollowCmp.AddElectron(followCmp.transform);
                // Each qualifying call subscribes a Died handler, which removes the dying unit's
                // own transform from the orbit.
                enemyHero.TargetUnit.GetSceneComponent<DeathComponent>().Died += o => atomicOrbitalFollowCmp.RemoveElectron(o.GetController().transform);

                //附加Atomic伤害加成效果
                var args = ObjectPool<UnitEventArgs>.Get().Initialize(enemyHero.TargetUnit);
                // The pooled args go back to the pool as soon as ForEach returns.
                ability.GetCaster().GetSceneComponent<UnitModifierCmp>().ForEach(m => m.RaiseEvent(ModifierTokens.MarkerEcho, args));
                ObjectPool<UnitEventArgs>.Release(args);
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Raises MarkerEcho on the caster's modifiers once per resolved target, each time with a
        /// freshly initialised pooled UnitEventArgs for that target.
        /// </summary>
        public static void HeroSpawnUnit(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Unit2 caster = e.GetCasterUnit();
            Ability3 ability = e.GetParamReader();
            // The modifier list comes from ability.GetCaster(), while the pooled args are released
            // after each target.
            UnitModifierCmp modifierCmp = ability.GetCaster().GetSceneComponent<UnitModifierCmp>();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            foreach (var vtargetData in list)
            {
                var args = ObjectPool<UnitEventArgs>.Get().Initialize(vtargetData.TargetUnit);
                modifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerEcho, args));
                ObjectPool<UnitEventArgs>.Release(args);
            }
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Surrounds the caster with count (default 1) SurroundHeart instances orbiting its
        /// "Model/Center". The first call builds a "HeartSurround" child with a GhostKnife
        /// configured from radius (default 2) and RotationSpeed (default 200). Later calls add the
        /// new instances to the existing GhostKnife and ignore those settings. Any exception, such
        /// as a missing Model/Center, is only logged.
        /// </summary>
        public static void AddHeartSurround(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                List<GameObject> goList = new List<GameObject>();
                GameObject go = AssetBundles.AssetBundleManager.LoadAsset<GameObject>("ability/SurroundHeart");
                // The caster's body collider is switched off as soon as any heart is added.
                // RemoveHeartSurround turns it back on when no hearts remain.
                if (count > 0)
                {
                    modelCmp.BodyCollider.enabled = false;
                }

                for (int i = 0; i < count; i++)
                {
                    GameObject instance = GameObject.Instantiate(go);
                    // Each heart is given the caster's ModelCmp before it is placed.
                    instance.GetComponent<BodyController>().ModelCmp = modelCmp;
                    goList.Add(instance);
                    instance.transform.localPosition = Vector2.zero;
                    SkeletonAnimation spine = instance.GetComponentInChildren<SkeletonAnimation>();
                    // Plays the "chuxian" animation once on track 0, then queues the looping
                    // "idle" after it with no delay.
                    spine.state.SetAnimation(0, "chuxian", false);
                    spine.state.AddAnimation(0, "idle", true, 0f);
                }

                // Transform.Find with a slash path searches nested children, so the ModelCmp
                // object must have Model/Center below it.
                Transform center = modelCmp.transform.Find("Model/Center");
                Transform heartSurround = center.Find("HeartSurround");
                if (heartSurround == null)
                {
                    GameObject root = new GameObject("HeartSurround");
                    heartSurround = root.transform;
                    heartSurround.SetParent(center, false);

                    // childNotRotate is set to true here, whereas the FlyKnife orbits leave it
                    // unset.
                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    var rotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref rotationSpeed);
                    ghostKnife.RotationSpeed = rotationSpeed;
                }
                else
                {
                    // AddChild is called once per new instance, in creation order.
                    GhostKnife ghostKnife = heartSurround.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes count hearts from the GhostKnife under HeartSurround. It re-enables the body
        /// collider when that node reports no children left, and does nothing when the node was
        /// never built.
        /// </summary>
        public static void RemoveHeartSurround(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform heartSurround = center.Find("HeartSurround");
                if (heartSurround != null)
                {
                    GhostKnife ghostKnife = heartSurround.GetComponent<GhostKnife>();
                    ghostKnife.RemoveChild(count);
                    if (ghostKnife.transform.childCount == 0)
                    {
                        modelCmp.BodyCollider.enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds or extends a "SurroundShield" orbit like AddHeartSurround, with every Animator in
        /// each shield slowed to half speed. Each shield's DeathComponent gets a handler that, 6
        /// real-time seconds after death, calls SetUnit on its DestructibleCmp with its own Rank
        /// and Team. The body collider is not changed.
        /// </summary>
        public static void AddShieldSurround(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                List<GameObject> goList = new List<GameObject>();
                GameObject go = AssetBundles.AssetBundleManager.LoadAsset<GameObject>("ability/SurroundShield");

                for (int i = 0; i < count; i++)
                {
                    GameObject instance = GameObject.Instantiate(go);
                    var animObjs = instance.GetComponentsInChildren<Animator>();
                    foreach (Animator anim in animObjs)
                    {
                        anim.speed = 0.5f;
                    }

                    instance.GetComponent<DeathComponent>().Died += unit =>
                    {
                        // The coroutine runs on the dying unit's own controller, so it stops if
                        // that GameObject is deactivated or destroyed before 6 seconds pass.
                        // DelayedCall waits in unscaled time.
                        unit.GetController().StartCoroutine(DelayedCall(6, () =>
                        {
                            DestructibleCmp destructible = unit.GetSceneComponent<DestructibleCmp>();
                            destructible.SetUnit(destructible.Controller.Data.Rank, destructible.Team);
                        }));                
                    };
                    goList.Add(instance);
                    instance.transform.localPosition = Vector2.zero;
                }

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform shieldSurround = center.Find("SurroundShield");
                if (shieldSurround == null)
                {
                    GameObject root = new GameObject("SurroundShield");
                    shieldSurround = root.transform;
                    shieldSurround.SetParent(center, false);

                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = shieldSurround.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes count shields from the SurroundShield orbit and leaves the body collider
        /// unchanged.
        /// </summary>
        public static void RemoveShieldSurround(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform heartSurround = center.Find("SurroundShield");
                if (heartSurround != null)
                {
                    GhostKnife ghostKnife = heartSurround.GetComponent<GhostKnife>();
                    ghostKnife.RemoveChild(count);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
            
        /// <summary>
        /// Spawns count (default 1) bullets of config BulletId (default 0) at the caster's aim
        /// point, owned by the caster, and puts them on a "FlyKnife1" GhostKnife orbit around
        /// Model/Center. Each spawn raises MarkerIndia on the caster's modifiers. Afterwards every
        /// active orbiting child gets Damage = damage × the source unit's BodyDamage, so older
        /// knives are updated too. Example: damage 3 and BodyDamage 1.5 give 4.5.
        /// </summary>
        public static void AddFlyKnife1(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);

                List<GameObject> goList = new List<GameObject>();
                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance
                        .SpawnUnit(weaponBulletData.Prefab, weaponBulletId, unit.Team,
                            modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    // This first Damage is overwritten by the final pass for each child that is
                    // active under the FlyKnife1 node.
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);
                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        // Raised once per bullet, with that bullet's Data in the args.
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife1 = center.Find("FlyKnife1");
                // On the first call, the node is created and all new bullets go to SetRadius at
                // once. Later calls keep the existing radius and speed and add bullets one by one.
                if (flyKnife1 == null)
                {
                    GameObject root = new GameObject("FlyKnife1");
                    flyKnife1 = root.transform;
                    flyKnife1.SetParent(center, false);

                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    var rotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref rotationSpeed);
                    ghostKnife.RotationSpeed = rotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = flyKnife1.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                // BodyDamage is read from ability.GetSourceUnit(). Without it, the scale stays at
                // 1.
                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                // Inactive children keep their previous Damage. UpdateFlyKnife1 recomputes all
                // children without that filter.
                foreach (Transform child in flyKnife1)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damage * damageScale;
                    }
                }

            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }


        /// <summary>
        /// Removes count knives from the FlyKnife1 orbit. It does nothing if the node does not
        /// exist, and it logs rather than throws on error.
        /// </summary>
        public static void RemoveFlyKnife1(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife1 = center.Find("FlyKnife1");
                if (flyKnife1 != null)
                {
                    GhostKnife ghostKnife = flyKnife1.GetComponent<GhostKnife>();
                    ghostKnife.RemoveChild(count);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recomputes Damage for every child of FlyKnife1, active or not, from the current damage
        /// special and BodyDamage. Returns quietly when the node does not exist. A child without a
        /// BulletCmp makes the loop throw, and that exception is caught and logged.
        /// </summary>
        public static void UpdateFlyKnife1(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);

                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife1 = center.Find("FlyKnife1");
                if (flyKnife1 == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in flyKnife1)
                {
                    child.GetComponent<BulletCmp>().Damage = damage * damageScale;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as AddFlyKnife1 but for the "FlyKnife2" node, which is looked up before the bullets
        /// are spawned.
        /// </summary>
        public static void AddFlyKnife2(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);

                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife2 = center.Find("FlyKnife2");
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);

                List<GameObject> goList = new List<GameObject>();

                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(weaponBulletData.Prefab,
                        weaponBulletId, unit.Team, modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);
                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }

                if (flyKnife2 == null)
                {
                    GameObject root = new GameObject("FlyKnife2");
                    flyKnife2 = root.transform;
                    flyKnife2.SetParent(center, false);

                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = flyKnife2.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in flyKnife2)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// FlyKnife2 removal. It has no try/catch, so a missing ModelCmp or Model/Center throws to
        /// the caller.
        /// </summary>
        public static void RemoveFlyKnife2(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
            Ability3 ability = e.GetParamReader();
            int count = 1;
            ability.TryGetSpecialInt("count", ref count);

            Transform center = modelCmp.transform.Find("Model/Center");
            Transform flyKnife2 = center.Find("FlyKnife2");
            if (flyKnife2 != null)
            {
                GhostKnife ghostKnife = flyKnife2.GetComponent<GhostKnife>();
                ghostKnife.RemoveChild(count);
            }
        }

        /// <summary>
        /// Damage refresh for FlyKnife2, matching UpdateFlyKnife1, including the unfiltered child
        /// loop.
        /// </summary>
        public static void UpdateFlyKnife2(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife2 = center.Find("FlyKnife2");
                if (flyKnife2 == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in flyKnife2)
                {
                    child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
        
        
        /// <summary>
        /// FlyKnife3 variant of AddFlyKnife1. A newly built node also sets childLookCenter2 on its
        /// GhostKnife.
        /// </summary>
        public static void AddFlyKnife3(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                    
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);
                    
                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife = center.Find("FlyKnife3");
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);
                List<GameObject> goList = new List<GameObject>();
                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(weaponBulletData.Prefab,
                        weaponBulletId, unit.Team, modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);

                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }
                    
                if(flyKnife == null)
                {
                    GameObject root = new GameObject("FlyKnife3");
                    flyKnife = root.transform;
                    flyKnife.SetParent(center, false);

                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                    // Set only when the node is created. Later calls reuse this GhostKnife, which
                    // keeps the flag.
                    ghostKnife.childLookCenter2 = true;
                }
                else
                {
                    GhostKnife ghostKnife = flyKnife.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in flyKnife)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                    }
                }
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// FlyKnife3 removal, also without a try/catch.
        /// </summary>
        public static void RemoveFlyKnife3(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
            Ability3 ability = e.GetParamReader();
            int count = 1;
            ability.TryGetSpecialInt("count", ref count);

            Transform center = modelCmp.transform.Find("Model/Center");
            Transform flyKnife = center.Find("FlyKnife3");
            if(flyKnife != null)
            {
                GhostKnife ghostKnife = flyKnife.GetComponent<GhostKnife>();
                ghostKnife.RemoveChild(count);
            }
        }

        /// <summary>
        /// Damage refresh for FlyKnife3 children, active or not.
        /// </summary>
        public static void UpdateFlyKnife3(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform flyKnife = center.Find("FlyKnife3");
                if (flyKnife == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in flyKnife)
                {
                    child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
        
        
        
        /// <summary>
        /// GhostFire orbit, with the same spawn, event and damage steps as the FlyKnife handlers. A
        /// new GhostKnife gets childNotRotate set.
        /// </summary>
        public static void AddGhostFire(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);
                
                Transform center = modelCmp.transform.Find("Model/Center");
                Transform ghostFire = center.Find("GhostFire");
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);
                List<GameObject> goList = new List<GameObject>();
                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(weaponBulletData.Prefab,
                        weaponBulletId, unit.Team, modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);
                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }

                if (ghostFire == null)
                {
                    GameObject root = new GameObject("GhostFire");
                    ghostFire = root.transform;
                    ghostFire.SetParent(center, false);
                    
                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = ghostFire.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in ghostFire)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes count bullets from the GhostFire orbit. Exceptions are not caught here.
        /// </summary>
        public static void RemoveGhostFire(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
            Ability3 ability = e.GetParamReader();
            int count = 1;
            ability.TryGetSpecialInt("count", ref count);

            Transform center = modelCmp.transform.Find("Model/Center");
            Transform ghostFire = center.Find("GhostFire");
            if(ghostFire != null)
            {
                GhostKnife ghostKnife = ghostFire.GetComponent<GhostKnife>();
                ghostKnife.RemoveChild(count);
            }
        }

        /// <summary>
        /// Recomputes Damage for every GhostFire child.
        /// </summary>
        public static void UpdateGhostFire(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform ghostFire = center.Find("GhostFire");
                if (ghostFire == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in ghostFire)
                {
                    child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
        
        
        
        /// <summary>
        /// IceSnow orbit, with the same steps as AddGhostFire, except that a new GhostKnife gets
        /// Vector2.up as a third SetRadius argument.
        /// </summary>
        public static void AddIceSnow(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform IceSnow = center.Find("IceSnow");
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);
                List<GameObject> goList = new List<GameObject>();

                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(weaponBulletData.Prefab,
                        weaponBulletId, unit.Team, modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);
                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }

                if (IceSnow == null)
                {
                    GameObject root = new GameObject("IceSnow");
                    IceSnow = root.transform;
                    IceSnow.SetParent(center, false);
                    
                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList,Vector2.up);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = IceSnow.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in IceSnow)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes count bullets from the IceSnow orbit.
        /// </summary>
        public static void RemoveIceSnow(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
            Ability3 ability = e.GetParamReader();
            int count = 1;
            ability.TryGetSpecialInt("count", ref count);

            Transform center = modelCmp.transform.Find("Model/Center");
            Transform IceSnow = center.Find("IceSnow");
            if(IceSnow != null)
            {
                GhostKnife ghostKnife = IceSnow.GetComponent<GhostKnife>();
                ghostKnife.RemoveChild(count);
            }
        }

        /// <summary>
        /// Recomputes Damage for every IceSnow child.
        /// </summary>
        public static void UpdateIceSnow(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform IceSnow = center.Find("IceSnow");
                if (IceSnow == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in IceSnow)
                {
                    child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
        
        
        
        /// <summary>
        /// GhostPoison orbit, built the same way as AddGhostFire.
        /// </summary>
        public static void AddGhostPoison(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                var unit = e.GetCasterUnit();
                ModelCmp modelCmp = unit.GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);

                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform GhostPoison = center.Find("GhostPoison");
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);
                List<GameObject> goList = new List<GameObject>();

                UnitModifierCmp unitModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                for (int i = 0; i < count; i++)
                {
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(weaponBulletData.Prefab,
                        weaponBulletId, unit.Team, modelCmp.AimTransform.position);
                    bullet.Owner = unit;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    goList.Add(bullet.gameObject);
                    if (unitModifierCmp)
                    {
                        UnitEventArgs eventData = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);
                        unitModifierCmp.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerIndia, eventData));
                        ObjectPool<UnitEventArgs>.Release(eventData);
                    }
                }

                if (GhostPoison == null)
                {
                    GameObject root = new GameObject("GhostPoison");
                    GhostPoison = root.transform;
                    GhostPoison.SetParent(center, false);
                    
                    GhostKnife ghostKnife = root.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    float radius = 2;
                    ability.TryGetSpecialFloat("radius", ref radius);
                    ghostKnife.SetRadius(radius, goList);
                    int RotationSpeed = 200;
                    ability.TryGetSpecialInt("RotationSpeed", ref RotationSpeed);
                    ghostKnife.RotationSpeed = RotationSpeed;
                }
                else
                {
                    GhostKnife ghostKnife = GhostPoison.GetComponent<GhostKnife>();
                    for (int i = 0; i < count; i++)
                    {
                        var child = goList[i];
                        ghostKnife.AddChild(child);
                    }
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in GhostPoison)
                {
                    if (child.gameObject.activeSelf)
                    {
                        child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes count bullets from the GhostPoison orbit.
        /// </summary>
        public static void RemoveGhostPoison(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
            Ability3 ability = e.GetParamReader();
            int count = 1;
            ability.TryGetSpecialInt("count", ref count);

            Transform center = modelCmp.transform.Find("Model/Center");
            Transform GhostPoison = center.Find("GhostPoison");
            if(GhostPoison != null)
            {
                GhostKnife ghostKnife = GhostPoison.GetComponent<GhostKnife>();
                ghostKnife.RemoveChild(count);
            }
        }

        /// <summary>
        /// Recomputes Damage for every GhostPoison child.
        /// </summary>
        public static void UpdateGhostPoison(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                ModelCmp modelCmp = e.GetCasterUnit().GetSceneComponent<ModelCmp>();
                Ability3 ability = e.GetParamReader();
                int count = 1;
                ability.TryGetSpecialInt("count", ref count);
                int damage = 1;
                ability.TryGetSpecialInt("damage", ref damage);
                int damage2 = 1;
                ability.TryGetSpecialInt("damage2", ref damage2);
                int weaponBulletId = 0;
                ability.TryGetSpecialInt("BulletId", ref weaponBulletId);

                Transform center = modelCmp.transform.Find("Model/Center");
                Transform GhostPoison = center.Find("GhostPoison");
                if (GhostPoison == null)
                {
                    return;
                }

                float damageScale = 1f;
                BodyDamage bodyDamage = ability.GetSourceUnit().FindComponent<BodyDamage>();
                if (bodyDamage != null)
                {
                    damageScale = bodyDamage.Value;
                }

                foreach (Transform child in GhostPoison)
                {
                    child.GetComponent<BulletCmp>().Damage = damageScale * damage;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }


        /// <summary>
        /// Slows each resolved bullet to bulletSpeed percent (default 10) of its current velocity.
        /// The original velocity is recorded in a Unit2-to-Vector3 map stored on the ability under
        /// "slownBulletDown", so RecoveryBulletSpeed can restore it. Bullets already recorded are
        /// skipped, so repeated calls do not compound. Example: a velocity of (8, 6) has magnitude
        /// 10, so at 10 percent the bullet moves along (0.8, 0.6) at speed 1.
        /// </summary>
        public static void SlowDownBulletSpeed(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Ability3 ability = e.GetParamReader();
            Dictionary<Unit2, Vector3> dic = ability.GetData("slownBulletDown") as Dictionary<Unit2
                , Vector3>;
            if (dic == null)
            {
                dic = new Dictionary<Unit2, Vector3>();
                ability.SetData("slownBulletDown", dic);
            }


            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            //修改子弹飞行速度
            foreach (var vtargetData in list)
            {
                Unit2 bullet = vtargetData.TargetUnit;
                // Only units of kind Bullet are touched, and other resolved units are ignored.
                if (bullet.Kind == UnitKind2.Bullet)
                {
                    BaseMove bulletMove = bullet.GetSceneComponent<BaseMove>();
                    if (bulletMove == null)
                    {
                        continue;
                    }

                    // A bullet with StaticMove is swapped for the UnitController on its
                    // transform's parent, and that unit's BaseMove is slowed instead. The parent
                    // must carry a UnitController.
                    if (bulletMove is StaticMove)
                    {
                        bullet = bullet.GetController().transform.parent.gameObject.GetComponent<
                            UnitController>().Data;
                        bulletMove = bullet.GetSceneComponent<BaseMove>();
                    }

                    if (bulletMove == null)
                    {
                        continue;
                    }

                    // The map key is the unit actually slowed, so several resolved children of one
                    // parent slow that parent only once.
                    if (dic.ContainsKey(bullet))
                    {
                        continue;
                    }


                    Vector3 original = bulletMove.GetVelocity();
                    dic[bullet] = original;

                    float speedPct = 10; //10%
                    // The percent is re-read for each bullet and then turned into a fraction.
                    ability.TryGetSpecialFloat("bulletSpeed", ref speedPct);
                    speedPct = speedPct / 100f;
                    var targetSpeed = original * speedPct;
                    var targetSpeedMagnitude = targetSpeed.magnitude;
                    // The direction is kept and only the speed changes, because Move receives the
                    // original's unit vector and the reduced magnitude.
                    bulletMove.Move(original.normalized, targetSpeedMagnitude);
                    SwingMove swingMove = bulletMove as SwingMove;
                    if (swingMove)
                    {
                        // A SwingMove also has its amplitude scaled by the same fraction.
                        swingMove.AmplitudeMul = speedPct;
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Restores every bullet recorded by SlowDownBulletSpeed to its saved velocity and resets
        /// its SwingMove amplitude to 1. It then clears the key so the next slow starts from an
        /// empty map. Does nothing if no map was stored.
        /// </summary>
        public static void RecoveryBulletSpeed(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Ability3 ability = e.GetParamReader();
            Dictionary<Unit2, Vector3> dic = ability.GetData("slownBulletDown") as Dictionary<Unit2
                , Vector3>;
            if (dic == null)
            {
                return;
            }


            //修改子弹飞行速度
            foreach (var kv in dic)
            {
                Unit2 bullet = kv.Key;
                // Entries whose unit is null or has no BaseMove are skipped, but they are still
                // dropped along with the map.
                if (bullet == null)
                {
                    continue;
                }

                if (bullet.Kind == UnitKind2.Bullet)
                {
                    BaseMove bulletMove = bullet.GetSceneComponent<BaseMove>();
                    if (bulletMove == null)
                    {
                        continue;
                    }

                    Vector3 original = kv.Value;
                    // The saved direction is restored, not the bullet's current heading.
                    bulletMove.Move(original.normalized, original.magnitude);
                    SwingMove swingMove = bulletMove as SwingMove;
                    if (swingMove)
                    {
                        swingMove.AmplitudeMul = 1;
                    }
                }
            }

            dic = null;
            // Writing null to the key lets the next SlowDownBulletSpeed create a new map.
            ability.SetData("slownBulletDown", null);
        }

        //Ability_Trigger_Bullet_ChangeDMG
        public static void ChangeMeleeDamage(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            // Raises the pending hit's Total by pct percent (default 0) only when the hit is a
            // crit, once per resolved target with a UnitModifierCmp. Example: pct 50 gives a
            // factor of 1.5, so a crit of 20 becomes 30, and a second qualifying target makes it
            // 45.
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, t);
            var pct = 0;
            e.GetParamReader().TryGetSpecialInt("pct", ref pct);
            // pct is a bonus on top of 100, so 0 leaves the factor at 1.
            pct = pct + 100;
            var pctFloat = pct / 100f;
            foreach (var vtargetData in list)
            {
                UnitModifierCmp unitModifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                if (unitModifierCmp == null)
                {
                    continue;
                }

                var modifierEntry = e.Modifiers.Get("Damage") as DamageInfo;

                if (modifierEntry != null)
                {
                    if (modifierEntry.IsCrit)
                        modifierEntry.Total = (int) (modifierEntry.Total * pctFloat);
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Fires the caster's slot-0 weapon multiple times (default 0, which fires nothing) through
        /// a coroutine on the caster's controller, shoot_interval seconds apart. Shot i passes i ×
        /// delayTime to FireBulletWidthDelayMove. Example: multiple 3, interval 0.2 and delayTime
        /// 0.1 fire at 0, 0.2 and 0.4 seconds with 0, 0.1 and 0.2.
        /// </summary>
        public static void FireBulletWithDelay(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var ability = e.GetParamReader();
            var caster = e.GetCasterUnit();

            var multiple = 0;
            ability.TryGetSpecialInt("multiple", ref multiple);
            var interval = 0f;
            ability.TryGetSpecialFloat("shoot_interval", ref interval);
            var delayTime = 0f;
            ability.TryGetSpecialFloat("delayTime", ref delayTime);
            var raiseEvent = true;
            // RaiseEvent comes from the block's key and defaults to true.
            ability.TryGetBool(data["RaiseEvent"], ref raiseEvent);
            
            var weaponCmp = caster.GetSceneComponent<WeaponCmp>();
            if (weaponCmp)
            {
                var weapon = weaponCmp.GetWeapon(0);
                if (weapon == null)
                {
                    return;
                }

                // The local function looks up the weapon object through InstanceIdRegistry on
                // every shot, so a missing FireBulletCmp only skips that shot.
                void FireDelayed(int index)
                {
                    var fireBulletCmp = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId)
                        .GetComponent<FireBulletCmp>();
                    if (fireBulletCmp)
                        fireBulletCmp.FireBulletWidthDelayMove(index * delayTime, raiseEvent);
                }

                caster.GetController().StartCoroutine(ForEachIntervalAct(multiple, interval,
                    FireDelayed));
            }
        }

        /// <summary>
        /// Calls callback with 0 to mul - 1, waiting interval seconds of scaled game time after
        /// each call, including the last. With mul at 0 or less, it ends at once.
        /// </summary>
        private static IEnumerator ForEachIntervalAct(int mul, float interval,
            System.Action<int> callback)
        {
            for (int i = 0; i < mul; i++)
            {
                callback(i);
                yield return new WaitForSeconds(interval);
            }
        }

        /// <summary>
        /// Fires the FireStarSystemBulletCmp of the caster's weapon at WeaponIndex (from the block,
        /// default 0). An empty slot, or a weapon object without that component, does nothing.
        /// </summary>
        public static void FireStarSystemBullet(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            Ability3 ability = e.GetParamReader();
            Unit2 caster = e.GetCasterUnit();
            var weaponIndex = 0;
            ability.TryGetInt(data["WeaponIndex"], ref weaponIndex);
            WeaponCmp weaponCmp = caster.GetSceneComponent<WeaponCmp>();
            if (weaponCmp)
            {
                WeaponItem weapon = weaponCmp.GetWeapon(weaponIndex);
                if (weapon == null)
                {
                    return;
                }

                var starSystemCmp =
                    Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId)
                        .GetComponent<FireStarSystemBulletCmp>();
                if (starSystemCmp)
                    starSystemCmp.Fire();
            }
        }

        /// <summary>
        /// Drops amount coins (block key "Coin", default 1) at each resolved target's position
        /// through the map's DropItemManager. It passes an upward (0, 1, 0) vector and 1 as the
        /// last argument.
        /// </summary>
        public static void DropCoin(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            var ability = e.GetParamReader();
            var amount = 1;
            ability.TryGetInt(data["Coin"], ref amount);

            
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController unitController = vtargetData.TargetUnit.GetController();
                MapSystem.Instance2.DropItemManager.SpawnCoins(unitController.transform.position, amount, null,
                    new Vector3(0, 1, 0), 1f); 
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        //Ability_Trigger_Bullet_LayPoison
        public static void LayPoison(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            //获取位置
            var currentPos = (Vector2) e.GetCasterUnit().GetController().transform
                .position;
            //在攻击范围内随机产生3位置
            float scatterRange = 3;
            // Picks three points, each offset from the caster's position by independent uniform
            // values in [-3, 3] on x and y. The points therefore fall in a 6-by-6 square rather
            // than a circle, and they can overlap.
            Vector2 firstPoint = currentPos +
                         new Vector2(UnityEngine.Random.Range(-scatterRange, scatterRange),
                             UnityEngine.Random.Range(-scatterRange, scatterRange));
            Vector2 secondPoint = currentPos +
                         new Vector2(UnityEngine.Random.Range(-scatterRange, scatterRange),
                             UnityEngine.Random.Range(-scatterRange, scatterRange));
            Vector2 thirdPoint = currentPos +
                         new Vector2(UnityEngine.Random.Range(-scatterRange, scatterRange),
                             UnityEngine.Random.Range(-scatterRange, scatterRange));
            Vector2[] poisonPoints = new Vector2[] {firstPoint, secondPoint, thirdPoint};
            //产生毒液区

            for (int i = 0; i < 3; i++)
            {
                var poisonPoint = poisonPoints[i];
                // Each zone is spawned through UnitSpawnMgr with the caster as its source, then
                // moved under MapParent.
                Component poisonZone = UnitSpawnMgr.Instance.SpawnUnit(e.GetCasterUnit(), 0,
                    "item/SlimePoison", poisonPoint, false, true, true);
                // Assigning transform.parent keeps the world position, and the position is then
                // set again to the chosen point.
                poisonZone.transform.parent = MapSystem.Instance2.MapParent.transform;
                poisonZone.transform.position = poisonPoint;
            }
        }

        /// <summary>
        /// Shoots a row of linked bullets along the caster's slot-0 aim. A Linecast of 50 units
        /// from the fire point against BulletObjectLayer finds where the row stops, and one bullet
        /// is spawned per whole unit of that length. Example: a hit 7.6 units away gives 7 bullets,
        /// and no hit gives 50.
        /// </summary>
        public static void SpiderLinkBullet(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Unit2 caster = e.GetCasterUnit();
            WeaponItem weapon = caster.GetSceneComponent<WeaponCmp>().GetWeapon(0);
            FireCmp fc = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId)
                .GetComponent<FireCmp>();
            Vector2 start = fc.Firepoint.position;
            Vector2 dir = fc.AimDirection;
            Vector2 end = start + dir * 50.0f;
            var hit = Physics2D.Linecast(start, end, 1 << GameLayers.BulletObjectLayer);
            Vector2 stopPoint = hit.collider != null ? hit.point : end;
            float distance = 1;
            // The (int) cast truncates, so a stop point less than 1 unit away gives no bullets.
            var linkCount = (int) ((stopPoint - start).magnitude / distance);
            float linkRadius = 0.5f;
            for (int i = 0; i < linkCount; i++)
            {
                // This value becomes Move's second argument: i × 1 / 0.5 = 2i, so bullet 1 gets 2
                // and bullet 2 gets 4, while bullet 0 gets 0.1 instead of 0.
                float delay = i * distance / linkRadius;
                if (i == 0)
                {
                    delay = 0.1f;
                }

                // Every link uses the same fixed bullet config id, 15065.
                var bulletData = ConfigManager.Instance.GetBulletData(15065);
                UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id,
                    caster.Team, start);
                bullet.transform.localScale = new Vector3(fc.FireScale, fc.FireScale, fc.FireScale);
                bullet.GetComponent<DeathComponent>().DestoryOnDeath = true;
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                bullet.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                BulletCmp bc = bullet.GetComponent<BulletCmp>();
                bullet.Owner = caster;
                // Damage is the caster's Damage2 value, so the caster must have a Damage2.
                bc.Damage = caster.FindComponent<Damage2>().Value;
                bc.AdjustShadowPosition(fc.GunpointHeight);
                bullet.GetComponent<BaseMove>().Move(dir, delay);
                // InitLifeTime runs before StartLife, after the bullet has been given its
                // direction.
                bc.InitLifeTime();
                bc.StartLife();
            }
        }

        /// <summary>
        /// Two rows instead of one, at the aim angle minus 15 and plus 15 degrees. Each row has its
        /// own Linecast and link count. Example: aiming at 90 degrees gives rows at 75 and 105
        /// degrees.
        /// </summary>
        public static void SpiderLinkBulletElite(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Unit2 caster = e.GetCasterUnit();
            WeaponItem weapon = caster.GetSceneComponent<WeaponCmp>().GetWeapon(0);
            FireCmp fc = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId)
                .GetComponent<FireCmp>();
            Vector2 start = fc.Firepoint.position;
            Vector2 dir = fc.AimDirection;
            Vector2[] dirs = new Vector2[2];

            var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            angle -= 15;
            float rad = angle * Mathf.Deg2Rad;
            Vector2 sideDir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            sideDir.Normalize();
            dirs[0] = sideDir;

            // angle already had 15 subtracted, so adding 30 lands 15 degrees above the aim angle.
            angle = angle + 30;
            rad = angle * Mathf.Deg2Rad;
            sideDir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            sideDir.Normalize();
            dirs[1] = sideDir;
            for (int j = 0; j < 2; j++)
            {
                dir = dirs[j];
                Vector2 end = start + dir * 50.0f;
                var hit = Physics2D.Linecast(start, end, 1 << GameLayers.BulletObjectLayer);
                Vector2 stopPoint = hit.collider != null ? hit.point : end;

                float distance = 1;
                var linkCount = (int) ((stopPoint - start).magnitude / distance);
                float linkRadius = 0.5f;
                // The rotation is computed once per row and shared by that row's links.
                Quaternion q = Quaternion.AngleAxis(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg,
                    Vector3.forward);
                for (int i = 0; i < linkCount; i++)
                {
                    float delay = i * distance / linkRadius;
                    if (i == 0)
                    {
                        delay = 0.1f;
                    }

                    var bulletData = ConfigManager.Instance.GetBulletData(15065);
                    UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id,
                        caster.Team, start);
                    bullet.transform.localScale = new Vector3(fc.FireScale, fc.FireScale, fc.FireScale);
                    bullet.GetComponent<DeathComponent>().DestoryOnDeath = true;
                    bullet.transform.rotation = q;
                    BulletCmp bc = bullet.GetComponent<BulletCmp>();
                    bullet.Owner = caster;
                    bc.Damage = caster.FindComponent<Damage2>().Value;
                    bc.AdjustShadowPosition(fc.GunpointHeight);
                    bullet.GetComponent<BaseMove>().Move(dir, delay);
                    bc.InitLifeTime();
                    bc.StartLife();
                }
            }
        }

        /// <summary>
        /// Adds to each resolved bullet's addDamage a share of its owner's slot-0 weapon damage,
        /// computed as AmmoDamageRatio(40, 1 - ammo fraction), which grows as ammo runs out. Full
        /// ammo adds 0, and empty ammo adds 0.4 × weapon damage. Swords are skipped. The Owner must
        /// have a HeroCmp and the bullet a BulletCmp.
        /// </summary>
        public static void AmmoAddDamage(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            var ability = e.GetParamReader();
            var coin = 0;
            ability.TryGetSpecialInt("coin", ref coin);
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                // Stats come from the target's Owner, not from the target itself.
                UnitController ownerController = vtargetData.TargetUnit.Owner.GetController();
                float percent = ownerController.GetComponent<HeroCmp>().GetAmmoPercent();
                var weaponCmp = ownerController.GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        if (weapon is SwordItem)
                        {
                            continue;
                        }

                        float weaponDamage = weapon.Damage;
                        BulletCmp bulletEntity =
                            vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                        float bonusPercent = AmmoDamageRatio(40, 1 - percent);
                        bulletEntity.addDamage = bulletEntity.addDamage + bonusPercent * weaponDamage;
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// Mirror of AmmoAddDamage: it adds 0.4 minus the same ratio, so full ammo adds 0.4 ×
        /// weapon damage and empty ammo adds 0.
        /// </summary>
        public static void AmmoAddDamageReverse(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            var ability = e.GetParamReader();
            var coin = 0;
            ability.TryGetSpecialInt("coin", ref coin);
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController ownerController = vtargetData.TargetUnit.Owner.GetController();
                float percent = ownerController.GetComponent<HeroCmp>().GetAmmoPercent();
                var weaponCmp = ownerController.GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        if (weapon is SwordItem)
                        {
                            continue;
                        }

                        float weaponDamage = weapon.Damage;
                        BulletCmp bulletEntity =
                            vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                        float bonusPercent = AmmoDamageRatio(40, 1 - percent);
                        bonusPercent = 0.4f - bonusPercent;
                        bulletEntity.addDamage = bulletEntity.addDamage + bonusPercent * weaponDamage;
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }
        
        /// <summary>
        /// Returns (L - L / L^x) / 100 with L = level + 1, rising from 0 at x = 0 to level / 100 at
        /// x = 1. Example with level 40: L = 41, and x = 0.5 gives (41 - 41 / 6.40) / 100 ≈ 0.346,
        /// so most of the bonus is reached by half-empty.
        /// </summary>
        public static float AmmoDamageRatio(int level, float x)
        {
            level = level + 1;
            return ((level - level / Mathf.Pow(level, x)) / 100f);
        }

        /// <summary>
        /// Lowers the owner's slot-0 weapon attack interval percent as ammo runs out, through a
        /// weapon modifier named "ammo_attack_speed_inverse" that is created once and then updated.
        /// The percent runs from 100 at full ammo to 71 when empty.
        /// </summary>
        public static void AmmoAddAttackSpeed(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController unitController = vtargetData.TargetUnit.Owner.GetController();
                float percent = unitController.GetComponent<HeroCmp>().GetAmmoPercent();
                var weaponCmp = unitController.GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        if (weapon is SwordItem)
                        {
                            continue;
                        }

                        string modifierName = "ammo_attack_speed_inverse";

                        ItemAbility modifier = weapon.FindModifierByName(modifierName);
                        if (modifier == null)
                        {
                            modifier = new ItemAbility(modifierName, weapon);
                            weapon.AddModifier(modifier);
                        }

                        int minPercent = 40;
                        // level is the same 0-to-0.4 ratio as in AmmoAddDamage, reused here as a
                        // progress value.
                        var level = AmmoDamageRatio(minPercent, 1 - percent);

                        var multiple = 1 + (minPercent / 100f);
                        // 100 / 1.4 = 71.43, floored to 71. minPercent is reused to hold this
                        // interval floor.
                        minPercent = Mathf.FloorToInt(100 / multiple);
                        // level / 0.4 maps the ratio onto 0..1, and Lerp clamps it. Example: half
                        // ammo gives 0.346 / 0.4 ≈ 0.865, and 100 - 29 × 0.865 ≈ 74.9, which is
                        // cast to 74.
                        int targetPercent = (int) Mathf.Lerp(100, minPercent, level / 0.4f);
                        modifier.SetModifier(ModifierProperty.AttackInterval, AbilityOperation.Percent,
                            targetPercent.ToString());
                        // ApplyModifierFlags is called after SetModifier, for the AttackInterval
                        // property that was just set.
                        weapon.ApplyModifierFlags(ModifierProperty.AttackInterval);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds 20 percent of each resolved bullet's Damage to its addDamage, and repeated calls on
        /// the same bullet keep adding. Example: Damage 10 gains 2 per call.
        /// </summary>
        public static void BulletPierceAddDamage(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                BulletCmp bulletCmp = vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                if (bulletCmp != null)
                {
                    bulletCmp.addDamage += bulletCmp.Damage * 0.2f;
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds 0.2 × weapon damage to each bullet's addDamage for every point of difference
        /// between the owner's Health2 Armor and Current. Example: Armor 6, Current 4 and weapon
        /// damage 10 add 10 × 0.4 = 4. When Current exceeds Armor, the difference is negative and
        /// addDamage goes down.
        /// </summary>
        public static void BloodAddDamage(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            var ability = e.GetParamReader();
            var usedCoins = 0;
            ability.TryGetSpecialInt("coin", ref usedCoins);

            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController ownerController = vtargetData.TargetUnit.Owner.GetController();
                //获取欠缺Blood量
                Health2 health = ownerController.GetProperty<Health2>();
                int loseBloodCount = health.Armor - health.Current;
                var weaponCmp = ownerController.GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        float attack = weapon.Damage;
                        BulletCmp bulletEntity =
                            vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                        if (bulletEntity != null)
                            bulletEntity.addDamage += attack * (0.2f * loseBloodCount);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Adds 0.6 × the owner's slot-0 weapon damage to each resolved bullet's addDamage. The
        /// bullet must have a BulletCmp.
        /// </summary>
        public static void AddDamageReduceMovespeed(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

            foreach (var vtargetData in list)
            {
                var weaponCmp = vtargetData.TargetUnit.Owner.GetController().GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        float attack = weapon.Damage;
                        vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>().addDamage += attack * 0.6f;
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// Counts enemy units within radius (default 2) of the caster and adds 0.15 × that count ×
        /// the owner's slot-0 weapon damage to each bullet's addDamage. Example: 3 enemies and
        /// weapon damage 20 add 9.
        /// </summary>
        public static void MoreEnemyMoreDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            float radius = 2;
            ability.TryGetSpecialFloat("radius", ref radius);
            Unit2 owner = e.GetCasterUnit();

            // The 10-slot collider buffer is stored on the ability under "colliderCache", so it is
            // allocated once and reused.
            Collider2D[] colliderCache = ability.GetData("colliderCache") as Collider2D[];
            if (colliderCache == null)
            {
                colliderCache = new Collider2D[10];
                ability.SetData("colliderCache",colliderCache);
            }
            int enemyCount = 0;
            // OverlapCircleNonAlloc fills at most the buffer's 10 slots, so the count is capped at
            // 10. A unit with several colliders on UnitLayer is counted once per collider.
            int contactsCount = Physics2D.OverlapCircleNonAlloc(owner.GetController().transform.position,
                radius, colliderCache, 1 << GameLayers.UnitLayer);
            if (contactsCount > 0)
            {
                for (int i = 0; i < contactsCount; i++)
                {
                    //检查碰撞体正在碰撞的单位是否是敌人
                    var unitController = colliderCache[i].GetComponentInParent<UnitController>();
                    if (unitController != null)
                    {
                        // Enemy status is judged from the caster's side with IsTargetAllowed.
                        if (owner.IsTargetAllowed(unitController.Data.Team, TargetTeam.Enemy))
                        {
                            enemyCount++;
                        }
                    }
                }
            }


            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                var weaponCmp = vtargetData.TargetUnit.Owner.GetController().GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        float attack = weapon.Damage;
                        BulletCmp bulletEntity =
                            vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                        if (bulletEntity != null)
                            bulletEntity.addDamage += attack * (0.15f * enemyCount);
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// For each resolved target, draws a weighted index from [20, 80] and drops ammo at the
        /// target's position when index 0 comes up.
        /// </summary>
        public static void KillEnemyDropAmmo(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                var result = RandomHelper.WeightedIndex(new float[]
                {
                    20, 80
                });
                if (result == 0)
                {
                    MapSystem.Instance2.DropItemManager.DropAmmo(
                        vtargetData.TargetUnit.GetController().transform.position,
                        new Vector3(0, 1, 0),
                        0
                    );
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// When the caster's GoldCmp holds any gold, spends one gold per call (not per target) and
        /// adds 50 percent of each resolved bullet's Damage to its addDamage. With no gold or no
        /// GoldCmp, nothing happens.
        /// </summary>
        public static void BulletCostCoinAddDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            GoldCmp goldCmp = e.GetCasterUnit().GetSceneComponent<GoldCmp>();
            if (goldCmp && goldCmp.CurrentGold() > 0)
            {
                //消耗金币添加伤害
                goldCmp.ConsumeGold(1);
                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
                foreach (var vtargetData in list)
                {
                    BulletCmp bulletCmp =
                        vtargetData.TargetUnit.GetController().GetComponent<BulletCmp>();
                    if (bulletCmp != null)
                    {
                        bulletCmp.addDamage += bulletCmp.Damage * 0.5f;
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
        }

        //Ability_Trigger_Bullet_Active_StartDamageARGA1
        public static void CostAllAmmoOneDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            // Empties the owner's slot-0 gun in one shot. When the gun has ammo, the resolved
            // bullet gets modifier_super_damage scaled by the ammo count, and all ammo is
            // consumed. A fire-light effect is then placed at the fire point, the owner is knocked
            // back opposite the fire direction by 5, and the camera shakes. Non-gun weapons and an
            // empty gun do nothing.
            Ability3 ability = e.GetParamReader();
            Unit2 caster = e.GetCasterUnit();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController unitController = vtargetData.TargetUnit.Owner.GetController();
                var weaponCmp = unitController.GetComponent<WeaponCmp>();
                if (weaponCmp != null)
                {
                    var weapon = weaponCmp.GetWeapon(0);
                    if (weapon != null)
                    {
                        if (weapon is GunItem)
                        {
                            //消耗全部弹药
                            var gun = weapon as GunItem;
                            if (gun.Ammo > 0)
                            {
                                UnitController bulletController = vtargetData.TargetUnit.GetController();
                                if (bulletController.GetComponent<BulletCmp>() != null)
                                {
                                    UnitModifierCmp modifierCmp =
                                        bulletController.GetComponent<UnitModifierCmp>();
                                    // The modifier is constructed directly with new Ability2, with
                                    // the ability's caster as source and the bullet's data as
                                    // target.
                                    var modifier =
                                        new Ability2(ability.GetCaster(),
                                            bulletController.Data, "modifier_super_damage");
                                    // The bonus grows by 10 percentage points per round beyond the
                                    // first: 12 rounds give +110%, and a single round gives 0. It
                                    // reads Ammo, so it has to run before ConsumeAmmo
                                    // below empties the gun.
                                    int percentage = (int) ((gun.Ammo - 1) * 10f);
                                    modifier.SetProperty(StatType.Damage,
                                        AbilityOperation.BonusPercent,
                                        percentage.ToString());
                                    modifierCmp.AddModifier(modifier);
                                }

                                // Ammo is consumed even when the resolved unit has no BulletCmp,
                                // so the knockback and effects still happen.
                                gun.ConsumeAmmo(gun.Ammo);
                                //消耗弹药爆炸效果
                                FireCmp fireCmp =
                                    Singleton<InstanceIdRegistry>.Instance.GetItem(gun.InstanceId).GetComponent<FireCmp>();
                                GameObject fireLight =
                                    AssetBundles.AssetBundleManager.GetRecycledGameObject(
                                        "weapon/BigLauncherFireLightEffect", true);
                                fireLight.transform.rotation = fireCmp.Firepoint.rotation;
                                fireLight.transform.position = fireCmp.Firepoint.position;
                                // The negative of the fire point's right axis points back from the
                                // muzzle, so the owner is pushed away from where the gun points.
                                // The owner needs a MovementCmp.
                                unitController.GetComponent<MovementCmp>().Knockback(
                                    -fireCmp.Firepoint.right, 5, true);
                                CameraController.Instance.Shake(5, 0, 3, 0.2f, CameraController.ShakeType.Rotation);
                            }
                        }
                    }
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Waits delay seconds of real time, unaffected by Time.timeScale, then runs callback.
        /// AddShieldSurround uses it for its post-death call.
        /// </summary>
        private static IEnumerator DelayedCall(float delay, System.Action callback)
        {
            yield return new WaitForSecondsRealtime(delay);
            callback();
        }

        /// <summary>
        /// Works like KillEnemyDropAmmo, but with weights [10, 90] and a life flask instead of
        /// ammo.
        /// </summary>
        public static void DestructibleDropBlood(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                var result = RandomHelper.WeightedIndex(new float[] {10, 90});
                if (result == 0)
                {
                    MapSystem.Instance2.DropItemManager.DropLifeFlask(
                        vtargetData.TargetUnit.GetController().transform.position,
                        new Vector3(0, 1, 0),
                        0
                    );
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        //Ability_Trigger_Bullet_MoreNear
        public static void MoreNearMoreDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            // Scales the pending hit by each resolved unit's distance from its bornPos. That
            // distance minus 0.6 is clamped to 0..5, giving a factor from 1.5 up close to 0.5 far
            // away, and BonusValue gains Total × (factor - 1) per target. Example: distance 1.6
            // gives l = 1, factor 1.3 and +0.3 × Total; distance 3.1 gives factor 1 and no change;
            // 5.6 or more gives -0.5 × Total.
            Ability3 ability = e.GetParamReader();
            

            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            // The "Damage" entry must be a DamageInfo, because it is dereferenced in the loop
            // without a null check.
            DamageInfo eventArg = e.Modifiers.Get("Damage") as DamageInfo;
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController controller = vtargetData.TargetUnit.GetController();
                float l = Vector2.Distance(controller.transform.position, controller.bornPos);
                l = Mathf.Clamp(l - 0.6f, 0, 5);
                float x = 5;
                float scale = (1 - Mathf.Clamp01(l / x)) + 0.5f;
                eventArg.BonusValue += (eventArg.Total * (scale - 1));
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// Reverse of MoreNearMoreDamage: factor = clamped (distance - 0.6) / 5 + 0.5, running from
        /// 0.5 up close to 1.5 at 5.6 units or more. Example: distance 3.6 gives l = 3 and factor
        /// 1.1, so BonusValue gains 0.1 × Total.
        /// </summary>
        public static void MoreFarMoreDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            DamageInfo eventArg = e.Modifiers.Get("Damage") as DamageInfo;
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController controller = vtargetData.TargetUnit.GetController();
                float l = Mathf.Clamp(
                    Vector2.Distance(controller.transform.position, controller.bornPos) - 0.6f, 0,
                    5);
                float x = 5;
                float scale = (Mathf.Clamp01(l / x)) + 0.5f;
                eventArg.BonusValue += (eventArg.Total * (scale - 1));
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }
        /// <summary>
        /// For each resolved unit with a CreepCmp that is not already a ghost, spawns the creep
        /// with config id 10096 at its position in the current room on UnitKind.Hero. It then makes
        /// that creep a ghost with health equal to 20 percent of the caster's Damage2. Example: a
        /// Damage2 of 12 gives (int)2.4 = 2.
        /// </summary>
        public static void KillCreepTurnGhost(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
                foreach (var vtargetData in list)
                {
                    UnitController unit = vtargetData.TargetUnit.GetController();
                    int originalCreepId = 10096;
                    CreepCmp creepCmp = unit.GetComponent<CreepCmp>();
                    if (creepCmp != null && !creepCmp.isGhost)
                    {
                        int currentMapId = MapSystem.Instance2.Maps.CurrentRoomIndex;

                        Vector3 pos = unit.transform.position;
                        var creepInstance = UnitSpawnMgr.Instance.SpawnCreep(originalCreepId, pos,
                            currentMapId, UnitKind.Hero, true);

                        int hp = (int)(e.GetCasterUnit().FindComponent<Damage2>().Value * 0.2f);
                        creepInstance.GetComponent<CreepCmp>().SetGhost(hp);
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
        /// <summary>
        /// Adds 40 percent of Total to BonusValue for each resolved unit whose CreepCmp reports
        /// IsMagician. Every resolved unit must have a CreepCmp.
        /// </summary>
        public static void AddDamageForMagician(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            Ability3 ability = e.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            DamageInfo eventArg = e.Modifiers.Get("Damage") as DamageInfo;
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                var creepCmp = vtargetData.TargetUnit.GetController().GetComponent<CreepCmp>();
                if (creepCmp.IsMagician())
                {
                    eventArg.BonusValue += eventArg.Total * 0.4f;
                }
            }
            
            ListPool<AbilityTarget>.Release(list);
            
        }

        /// <summary>
        /// 获取弹药
        /// </summary>
        public static void GetAmmo(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                // Adds ammo (default 1) to each resolved hero's guns. The slot-0 gun is refilled
                // only when the hero's overall ammo percent is below 1, and the backpack slot-0
                // gun only when that gun is not full. Units without a HeroCmp or HeroWeaponCmp are
                // skipped.
                Ability3 ability = e.GetParamReader();
                int ammo = 1;
                ability.TryGetSpecialInt("ammo", ref ammo);
                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                foreach (var vtargetData in list)
                {
                    UnitController unit = vtargetData.TargetUnit.GetController();
                    HeroCmp heroCmp = unit.GetComponent<HeroCmp>();
                    if (heroCmp)
                    {
                        float percent = heroCmp.GetAmmoPercent();
                        HeroWeaponCmp heroWeaponCmp = unit.GetComponent<HeroWeaponCmp>();

                        if (heroWeaponCmp == null)
                        {
                            continue;
                        }


                        // The active gun's refill depends on HeroCmp.GetAmmoPercent, while the
                        // backpack gun below uses its own IsAmmoFull.
                        if (percent < 1)
                        {
                            var weapon = heroWeaponCmp.GetWeapon(0);
                            if (weapon != null && weapon is GunItem)
                            {
                                var gun = weapon as GunItem;
                                gun.AddAmmo(ammo);
                            }
                        }

                        var weapon2 = heroWeaponCmp.GetBackpackWeapon(0);
                        if (weapon2 != null)
                        {
                            if (weapon2 is GunItem)
                            {
                                var gun2 = weapon2 as GunItem;
                                if (!gun2.IsAmmoFull())
                                {
                                    gun2.AddAmmo(ammo);
                                }
                            }
                        }
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// 补满弹药
        /// </summary>
        public static void FullFillAmmo(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                // Adds MaxAmmo to both the hero's slot-0 gun and its backpack slot-0 gun. Any unit
                // with a HeroCmp must also have a HeroWeaponCmp; otherwise the call throws and the
                // exception is logged.
                Ability3 ability = e.GetParamReader();
                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                foreach (var vtargetData in list)
                {
                    UnitController unit = vtargetData.TargetUnit.GetController();
                    if (unit.GetComponent<HeroCmp>())
                    {
                        HeroWeaponCmp heroWeaponCmp = unit.GetComponent<HeroWeaponCmp>();
                        var weapon = heroWeaponCmp.GetWeapon(0);
                        if (weapon != null)
                        {
                            if (weapon is GunItem)
                            {
                                var gun = weapon as GunItem;
                                // Adds the full MaxAmmo whatever the gun currently holds.
                                gun.AddAmmo(gun.MaxAmmo);
                            }
                        }

                        var weapon2 = heroWeaponCmp.GetBackpackWeapon(0);
                        if (weapon2 != null)
                        {
                            if (weapon2 is GunItem)
                            {
                                var gun2 = weapon2 as GunItem;
                                // The backpack gun gets the same MaxAmmo addition.
                                gun2.AddAmmo(gun2.MaxAmmo);
                            }
                        }
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }


        /// <summary>
        /// Ability_Trigger_Bullet_MoreDamageMoreHurt_Hurt
        /// </summary>
        public static void MoreDamageMoreHurt_Hurt(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            // Adds the full Total to BonusValue once per resolved target. One target adds 1 ×
            // Total, and two add 2 × Total.
            Ability3 ability = e.GetParamReader();
            DamageInfo eventArg = e.Modifiers.Get("Damage") as DamageInfo;
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);
            foreach (var vtargetData in list)
            {
                UnitController unit = vtargetData.TargetUnit.GetController();
                eventArg.BonusValue += eventArg.Total
                                      * 1.0f;
            }
            
            ListPool<AbilityTarget>.Release(list);
        }

        /// <summary>
        /// Grants modifier_kill_multiple_add_damage_buff when this call completes kill_count
        /// (default 5) calls within kill_duration seconds (default 5). Times of recent calls are
        /// kept in a Queue&lt;float&gt; on the ability under "KillTime", capped at kill_count
        /// entries.
        /// </summary>
        public static void KillMultipleAddDamage(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var now = Time.time;
                object killTimeData = ability.GetData("KillTime");
                Queue<float> killTimeQueue;
                if (killTimeData == null)
                {
                    killTimeQueue = new Queue<float>();
                    ability.SetData("KillTime", killTimeQueue);
                }
                else
                {
                    killTimeQueue = killTimeData as Queue<float>;
                }

                bool effect = false;
                var count = 5;
                ability.TryGetSpecialInt("kill_count", ref count);
                var duration = 5f;
                ability.TryGetSpecialFloat("kill_duration", ref duration);
                // A full queue drops its oldest time first, so the window covers only the newest
                // kill_count - 1 earlier calls.
                if (killTimeQueue.Count == count)
                {
                    killTimeQueue.Dequeue();
                }

                // With count - 1 earlier times queued, the oldest must be within duration of now.
                // Example with count 5: calls at 0, 1, 2, 3 and 4.5 trigger (4.5 - 0 ≤ 5). A sixth
                // call at 6 drops 0 and triggers again (6 - 1 ≤ 5). A seventh at 9 drops 1 and
                // compares with 2, and 7 > 5, so no buff is given.
                if (killTimeQueue.Count == count - 1)
                {
                    var prev = killTimeQueue.Peek();
                    if (now - prev <= duration)
                    {
                        effect = true;
                    }
                }

                // The current time is queued whether or not the buff fires.
                killTimeQueue.Enqueue(now);

                //生效
                if (effect)
                {
                    List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                    TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                    foreach (var vtargetData in list)
                    {
                        if (vtargetData.TargetUnit != null)
                        {
                            UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                            // Targets whose UnitModifierCmp is missing or Locked are skipped. A
                            // modifier name that is not defined is only logged.
                            if (modifierCmp && !modifierCmp.Locked)
                            {
                                var modifierName = "modifier_kill_multiple_add_damage_buff";
                                Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                    modifierName);
                                if (buff == null)
                                {
                                    Debug.Log("Didn't find modifier " + modifierName);
                                }
                                else
                                {
                                    modifierCmp.AddModifier(buff);
                                }
                            }
                        }
                    }
                    
                    ListPool<AbilityTarget>.Release(list);
                    
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }


        public static void MoreGoldMoreDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                // Adds modifier_more_gold_more_damage_buff to each resolved unit with a GoldCmp,
                // after setting the special gold_count to a quarter of the gold gained since a
                // stored baseline. The baseline is stored under "lastgold" on the first call and
                // lowered when gold drops below it; this method does not raise it. Example:
                // baseline 100 and current 111 give (111 - 100) / 4 = 2 with integer division.
                // Spending down to 80 moves the baseline to 80 and gold_count to 0.
                Ability3 ability = e.GetParamReader();

                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                foreach (var vtargetData in list)
                {
                    GoldCmp goldCmp = vtargetData.TargetUnit.GetController().GetComponent<GoldCmp>();
                    if (goldCmp)
                    {
                        var currentGold = goldCmp.CurrentGold();
                        object lastGoldData = ability.GetData("lastgold");
                        int lastGold = 0;
                        if (lastGoldData != null)
                        {
                            lastGold = (int) lastGoldData;
                        }
                        else
                        {
                            lastGold = currentGold;
                            ability.SetData("lastgold", lastGold);
                        }

                        if (lastGold > currentGold)
                        {
                            lastGold = currentGold;
                            ability.SetData("lastgold", lastGold);
                        }

                        // Set before CreateModifier below, on the same Ability3 the modifier is
                        // created from.
                        ability.SetSpecialValue("gold_count", (currentGold - lastGold) / 4);

                        UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                        if (modifierCmp && !modifierCmp.Locked)
                        {
                            var modifierName = "modifier_more_gold_more_damage_buff";
                            Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                modifierName);
                            if (buff == null)
                            {
                                Debug.Log("Didn't find modifier " + modifierName);
                            }
                            else
                            {
                                modifierCmp.AddModifier(buff);
                            }
                        }
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the caster's Health2.Current is 2 or less, adds
        /// modifier_blood_under_2_add_damage_buff to each resolved unit whose UnitModifierCmp
        /// exists and is not Locked. The threshold is fixed at 2, and the caster must have a
        /// Health2.
        /// </summary>
        public static void BloodUnder2AddDamage(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var effect = false;
                var limit = 2;
                var arm = e.GetCasterUnit().FindComponent<Health2>().Current;
                if (arm <= limit)
                {
                    effect = true;
                }


                if (effect)
                {
                    List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                    TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                    foreach (var vtargetData in list)
                    {
                        if (vtargetData.TargetUnit != null)
                        {
                            UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                            if (modifierCmp && !modifierCmp.Locked)
                            {
                                var modifierName = "modifier_blood_under_2_add_damage_buff";
                                Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                    modifierName);
                                if (buff == null)
                                {
                                    Debug.Log("Didn't find modifier " + modifierName);
                                }
                                else
                                {
                                    modifierCmp.AddModifier(buff);
                                }
                            }
                        }
                    }
                    
                    ListPool<AbilityTarget>.Release(list);
                    
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// While the count stored under "livingCount" is below max_living_count (default 8), adds
        /// modifier_change_weapon_spawn_slime2 to resolved units and raises the count by 1 per
        /// modifier added. The limit is tested once before the loop, so several targets in one call
        /// can go past it: a count of 7 with two targets ends at 9. ChangeWeaponSpawnSlimeDie takes
        /// 1 off the same count.
        /// </summary>
        public static void ChangeWeaponSpawnSlime(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var effect = false;
                var maxLivingPhantom = 8;
                ability.TryGetSpecialInt("max_living_count", ref maxLivingPhantom);
                object livingCountData = ability.GetData("livingCount");
                int currentLifePhantom = 0;
                if (livingCountData != null)
                {
                    currentLifePhantom = (int) livingCountData;
                }

                if (currentLifePhantom < maxLivingPhantom)
                {
                    effect = true;
                }


                if (effect)
                {
                    List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                    TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                    foreach (var vtargetData in list)
                    {
                        if (vtargetData.TargetUnit != null)
                        {
                            UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                            if (modifierCmp && !modifierCmp.Locked)
                            {
                                var modifierName = "modifier_change_weapon_spawn_slime2";
                                Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                    modifierName);
                                if (buff == null)
                                {
                                    Debug.Log("Didn't find modifier " + modifierName);
                                }
                                else
                                {
                                    modifierCmp.AddModifier(buff);
                                    currentLifePhantom += 1;
                                    ability.SetData("livingCount", currentLifePhantom);
                                }
                            }
                        }
                    }
                    
                    ListPool<AbilityTarget>.Release(list);
                    
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subtracts 1 from the "livingCount" value that ChangeWeaponSpawnSlime keeps. If that key
        /// was never set, unboxing null throws and the exception is only logged. A result below 0
        /// is logged but still stored.
        /// </summary>
        public static void ChangeWeaponSpawnSlimeDie(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                int currentLifePhantom = (int) ability.GetData("livingCount");
                currentLifePhantom -= 1;
                if (currentLifePhantom < 0)
                {
                    Debug.LogError("somewhere error");
                }

                ability.SetData("livingCount", currentLifePhantom);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// For each resolved unit with an unlocked UnitModifierCmp, adds one kill to the count
        /// stored under "killCount", capped at 150, and writes that count into the special "add".
        /// It then replaces that unit's modifier_kill_add_damage_buff from this ability with a
        /// freshly created one. Example: the 151st counted kill leaves the count at 150.
        /// </summary>
        public static void KillAddDamage(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var caster = e.GetCasterUnit();
                object killCountData = ability.GetData("killCount");
                int currentKillCount = 0;
                if (killCountData != null)
                {
                    currentKillCount = (int) killCountData;
                }

                List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                foreach (var vtargetData in list)
                {
                    if (vtargetData.TargetUnit != null)
                    {
                        UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                        if (modifierCmp && !modifierCmp.Locked)
                        {
                            currentKillCount += 1;
                            if (currentKillCount >= 150)
                            {
                                currentKillCount = 150;
                            }

                            ability.SetSpecialValue("add", currentKillCount);
                            ability.SetData("killCount", currentKillCount);
                            var modifierName = "modifier_kill_add_damage_buff";
                            // The previous buff from this ability is removed before
                            // CreateModifier, so the new one is built after "add" has been
                            // updated.
                            modifierCmp.RemoveModifierByNameAndAbility(modifierName, ability);
                            Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                modifierName);
                            if (buff == null)
                            {
                                Debug.Log("Didn't find modifier " + modifierName);
                            }
                            else
                            {
                                modifierCmp.AddModifier(buff);
                            }
                        }
                    }
                }
                
                ListPool<AbilityTarget>.Release(list);
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Undoes KillAddDamage on the caster. It sets the special "add" to 1 and "killCount" to 0,
        /// and removes the modifier that GetModifierByName returns for
        /// modifier_kill_add_damage_buff. A caster without a UnitModifierCmp makes this throw, and
        /// the exception is logged.
        /// </summary>
        public static void KillAddDamageReset(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var caster = e.GetCasterUnit();
                ability.SetSpecialValue("add", 1);
                ability.SetData("killCount", 0);
                UnitModifierCmp modifierCmp = caster.GetSceneComponent<UnitModifierCmp>();
                var modifierName = "modifier_kill_add_damage_buff";
                var removeModifier = modifierCmp.GetModifierByName(modifierName);
                if (removeModifier != null)
                {
                    modifierCmp.RemoveModifier(removeModifier);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the block's "Armor" value (default 1) to the caster's
        /// ArmorTempStats.TempArmorValue. No MaxTempArmor limit is applied in this method.
        /// </summary>
        public static void AddTempArmor(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var number = 1;
                ability.TryGetInt(data["Armor"], ref number);
                ArmorTempStats armorStats = e.GetCasterUnit().FindComponent<ArmorTempStats>();
                if (armorStats != null)
                {
                    armorStats.TempArmorValue = armorStats.TempArmorValue + number;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns on the caster's HealthCmp auto-increase. BloodAutoIncreaseReset turns it off
        /// again.
        /// </summary>
        public static void BloodAutoIncrease(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var character = e.GetCasterUnit();
                HealthCmp healthCmp = character.GetSceneComponent<HealthCmp>();
                if (healthCmp)
                {
                    healthCmp.SetAutoIncrease(true);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns the caster's HealthCmp auto-increase off.
        /// </summary>
        public static void BloodAutoIncreaseReset(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var character = e.GetCasterUnit();
                HealthCmp healthCmp = character.GetSceneComponent<HealthCmp>();
                if (healthCmp)
                {
                    healthCmp.SetAutoIncrease(false);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns on fast armor restore on the caster's ArmorCmp. FastRestoreArmorReset turns it off
        /// again.
        /// </summary>
        public static void FastRestoreArmor(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var character = e.GetCasterUnit();
                ArmorCmp armorCmp = character.GetSceneComponent<ArmorCmp>();
                if (armorCmp)
                {
                    armorCmp.SetFastRestore(true);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns fast armor restore off on the caster's ArmorCmp.
        /// </summary>
        public static void FastRestoreArmorReset(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var character = e.GetCasterUnit();
                ArmorCmp armorCmp = character.GetSceneComponent<ArmorCmp>();
                if (armorCmp)
                {
                    armorCmp.SetFastRestore(false);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the same health gate as BloodUnder2AddDamage but grants
        /// modifier_blood_under_2_add_movespeed_buff instead.
        /// </summary>
        public static void BloodUnder2AddMoveSpeed(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();

                var effect = false;
                var limit = 2;
                var arm = e.GetCasterUnit().FindComponent<Health2>().Current;
                if (arm <= limit)
                {
                    effect = true;
                }


                if (effect)
                {
                    List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
                    TargetResolver.ResolveTargets(list, data["Target"], ability, e, target);

                    foreach (var vtargetData in list)
                    {
                        if (vtargetData.TargetUnit != null)
                        {
                            UnitModifierCmp modifierCmp = vtargetData.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                            if (modifierCmp && !modifierCmp.Locked)
                            {
                                var modifierName = "modifier_blood_under_2_add_movespeed_buff";
                                Ability2 buff = ability.CreateModifier(e.GetCasterUnit(), vtargetData.TargetUnit,
                                    modifierName);
                                if (buff == null)
                                {
                                    Debug.Log("Didn't find modifier " + modifierName);
                                }
                                else
                                {
                                    modifierCmp.AddModifier(buff);
                                }
                            }
                        }
                    }
                    
                    ListPool<AbilityTarget>.Release(list);
                    
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the caster's Health2.Current is 2 or less, fills its ArmorTempStats.TempArmorValue
        /// up to MaxTempArmor. It does not resolve targets.
        /// </summary>
        public static void BloodUnder2AddTempArmor(KVLib.KeyValue data, AbilityBase e,
            Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var effect = false;
                var limit = 2;
                var arm = e.GetCasterUnit().FindComponent<Health2>().Current;
                if (arm <= limit)
                {
                    effect = true;
                }


                if (effect)
                {
                    ArmorTempStats armorStats = e.GetCasterUnit().FindComponent<ArmorTempStats>();
                    if (armorStats != null)
                    {
                        armorStats.TempArmorValue = armorStats.MaxTempArmor;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Calls ExitStealth on the caster's HeroCmp. A missing HeroCmp throws, and the exception
        /// is logged.
        /// </summary>
        public static void ExitStealth(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        {
            try
            {
                Ability3 ability = e.GetParamReader();
                var character = e.GetCasterUnit();
                character.GetSceneComponent<HeroCmp>().ExitStealth();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }
        public static void ScientistBossFourDirLight(KVLib.KeyValue data, AbilityBase e, Unit2 target)
        { 
            try
            {
                // Fires four bullets from 1.13 units above the caster, in four directions 90
                // degrees apart from a random start. Bullet config comes from the block's
                // "BulletId" (default 16115) and damage from "Damage" (default 3). The bullets are
                // spawned in one SpawnUnits call on the creep side and are owned by the caster.
                Ability3 ability = e.GetParamReader();
                var caster = e.GetCasterUnit();
                Vector3 pos = caster.GetController().transform.position + new Vector3(0,1.13f,0);

                // Directions from GetRandomDirections are not unit length, so each one is
                // normalised before use. A start at the circle's exact centre would stay zero.
                var dirs = GetRandomDirections(4);
                int weaponBulletId = 16115;
                ability.TryGetInt(data["BulletId"], ref weaponBulletId);
                var weaponBulletData = ConfigManager.Instance.GetBulletData(weaponBulletId);

                UnitController[] bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(
                    weaponBulletData.Prefab, weaponBulletData.Id,
                    UnitKind.Creep,pos, 4);

                //伤害值
                int fireDamage = 3;
                ability.TryGetInt(data["Damage"], ref fireDamage);
                    
                for (int i = 0; i < dirs.Length; i++)
                {
                    var dir = dirs[i];

                    // All configuration happens in the final outer pass, where the inner loop sets
                    // up bullet k with direction k. SpawnUnits must return at least four
                    // controllers.
                    if (i == dirs.Length - 1)
                    {
                        for (int k = 0; k < dirs.Length; k++)
                        {
                            Vector2 realDir = dirs[k];
                            realDir.Normalize();
                            UnitController bullet = bullets[k];
                            BulletCmp bc = bullet.GetComponent<BulletCmp>();
                            bc.Damage = fireDamage;
                            bullet.Owner = caster;
                            
                            Vector2 start = pos;
                            
                            Vector2 end = start + realDir * 20.0f;
                            
                            var hit = Physics2D.Linecast(start, end, 1 << GameLayers.BulletObjectLayer);
                            
                            Vector2 hitPoint = hit.point;
                            
                            if(hit.transform != null)
                            {
                               end = hitPoint;
                            }
                            
                            // transform.right is set between InitLifeTime and StartLife so each
                            // bullet faces its own direction.
                            bc.InitLifeTime();
                            bc.transform.right = realDir;
                            bc.StartLife();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("ex:" + ex.ToString() + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raises MarkerGolf on every modifier in the caster controller's Modifier, with the
        /// caster's own data. MainAbilityAfter raises MarkerFoxtrot the same way.
        /// </summary>
        public static void MainAbilityStart(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var owner = e.GetCasterUnit().GetController();
            var eventData = ObjectPool<UnitEventArgs>.Get().Initialize(owner.Data);
            owner.Modifier.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerGolf, eventData));
            ObjectPool<UnitEventArgs>.Release(eventData);
        }

        public static void MainAbilityAfter(KVLib.KeyValue data, AbilityBase e, Unit2 t)
        {
            var owner = e.GetCasterUnit().GetController();
            var eventData = ObjectPool<UnitEventArgs>.Get().Initialize(owner.Data);
            owner.Modifier.ForEach(m => m.RaiseEvent(ModifierTokens.MarkerFoxtrot, eventData));
            ObjectPool<UnitEventArgs>.Release(eventData);
        }

        /// <summary>
        /// Shows a laser path indicator at position, pointing along direction. The TrashMan recycle
        /// bin for the prefab path is registered on first use, and then an instance is spawned,
        /// placed and rotated to the direction's angle. ShowLaserPath(20, length, onComplete)
        /// returns a tween whose completion despawns the instance back to the bin.
        /// </summary>
        private static void ShowLaserIndicator(Vector3 position, Vector2 direction, float length, Action onComplete = null)
        {
            string path = "weapon/LaserIndicator";
            GameObject prefab = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path);
            // The bin is registered first so that the spawn by path below can find it.
            if (TrashMan.recycleBinForGameObjectName(path) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
            }

            GameObject go = TrashMan.spawn(path, default(Vector3), default(Quaternion));
            LaserIndicator laser = go.GetComponent<LaserIndicator>();
            go.transform.position = position;
            laser.transform.rotation =
                Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            laser.ShowLaserPath(20, length, onComplete).OnComplete(() => { TrashMan.despawn(go); });
        }

        /// <summary>
        /// 获得随机方向
        /// </summary>
        private static Vector2[] GetRandomDirections(int number)
        {
            // Returns number directions spread evenly. The first is a random point inside the unit
            // circle, and each next one is that point rotated by a further 360 / number degrees.
            // Example: number 4 gives steps of 90, so i = 2 is the first rotated by 180. All
            // directions share the first's length, which can be anywhere from 0 to 1.
            var firstDirection = UnityEngine.Random.insideUnitCircle;
            Vector2[] forwards = new Vector2[number];
            var step = 360f / number;
            for (int i = 0; i < number; i++)
            {
                if (i == 0)
                {
                    forwards[i] = firstDirection;
                }
                else
                {
                    forwards[i] = GeometryUtils.RotateVector2(firstDirection, step * i);
                }
            }

            return forwards;
        }
    }
}

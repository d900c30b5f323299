/*
 * Health-backed damage receiver that turns an incoming hit into health loss and carries out its
 * consequences. TakeDamage raises before-damage notifications and rejects hits that fail
 * CanTakeDamage. It then lets modifier abilities and the base class adjust the hit, and passes the
 * total through an optional hook and a hazard multiplier. ApplyDamage then scales, clamps and
 * routes the damage through armor into HealthCmp. Afterwards the code shows the number, updates
 * tasks, may roll an instant-kill head shot on creeps, and on a kill drives death, attacker
 * abilities and statistics. Init must run before damage, since ApplyDamage and the head-shot check
 * read the unit it stores.
 */
using System;
using Rebellion.AssetBundles;
using Rebellion.Abilities;
using UnityEngine;
using Utils;

namespace Rebellion
{
    [RequireComponent(typeof(HealthCmp))]
    public class HurtHealthCmp : HurtBaseCmp, IInitializable
    {
        /// <summary>
        /// When set and the attacker is known, its result replaces damageInfo.Total as the damage
        /// to apply. The arguments are the attacker, this unit and the hit.
        /// </summary>
        public Func<Unit2, Unit2, DamageInfo, float> IncomingDamageHook;

        private StateMachineCmp stateMachine;
        private ArmorCmp armor;
        private bool hasArmor;
        protected ModelSpineCmp modelSpine;
        protected bool hasModelSpine;
        protected HealthCmp health;

        private DamageAlleviation2 damageAlleviation;
        private DamageReduction damageReduction;

        private Unit2 ownerUnit;

        protected override void Awake()
        {
            base.Awake();
            stateMachine = GetComponent<StateMachineCmp>();
            armor = GetComponent<ArmorCmp>();
            hasArmor = armor != null;
            health = GetComponent<HealthCmp>();

            modelSpine = GetComponent<ModelSpineCmp>();
            hasModelSpine = modelSpine != null;
        }

        /// <summary>
        /// Either stat component may be null, and ApplyDamage skips whichever is missing.
        /// </summary>
        public virtual void Init(Unit2 unit)
        {
            ownerUnit = unit;
            damageAlleviation = unit.FindComponent<DamageAlleviation2>();
            damageReduction = unit.FindComponent<DamageReduction>();
        }

        public override bool TakeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            // Before-damage listeners run even for hits that CanTakeDamage then rejects.
            RaiseBeforeDamage(attacker, damageInfo);
            
            if (!CanTakeDamage(attacker, damageInfo))
            {
                return false;
            }

            // Sampled before any damage, because head shots apply only to a creep hit while at
            // full health.
            var wasFullHealth = health.IsFullHealth;
            if (hasModifier)
            {
                var args =
                    ObjectPool<DamageEventArgs>.Get().Initialize(attacker, damageInfo);
                modifier.ForEach(ability =>
                {
                    ability.RaiseEvent(ModifierTokens.TokenGolf, args);
                });
                ObjectPool<DamageEventArgs>.Release(args);
            }
            
            // Folds the poison and ice bonuses into damageInfo before its total is read.
            base.TakeDamage(attacker, damageInfo);
            
            float damage = damageInfo.Total;
            if (IncomingDamageHook != null && attacker != null)
            {
                damage = IncomingDamageHook(attacker, controller.Unit, damageInfo);
            }
            
            // Under a hazard buff, the attacker's HundredChainStat scales damage as a percentage,
            // so a value of 150 turns 80 damage into 120.
            if (hasModifier && modifier.HasHazardBuff())
            {
                var hundredChain = attacker.FindComponent<HundredChainStat>();
                if (hundredChain != null)
                {
                    damage *= hundredChain.Value / 100.0f;
                }
            }

            float actualDamage;
            // IgnoreArmor hits bypass armor, and ArmorAddOne is passed on to the armor component.
            // killed reports whether health ran out.
            bool killed = ApplyDamage(damage, damageInfo.ShowPopup, out actualDamage,
                (damageInfo.DamageType & DamageKind.IgnoreArmor) != 0,
                (damageInfo.DamageType & DamageKind.ArmorAddOne) != 0);

            RaiseAfterDamage(attacker, damageInfo);

            // Only combatants with a Spine model flash and show a number. Zero actual damage shows
            // nothing, and the shown value is truncated to int.
            if (hasModelSpine && controller.Unit.IsCombatant())
            {
                modelSpine.ChangeColor(Color.white, 0.07f);
                if (actualDamage != 0)
                {
                    DamageDisplayManager.Instance.DisplayDamage(controller, (int)actualDamage,
                        damageInfo.DamageType,
                        modelSpine.BodyBounds.center +
                        new Vector3(0, modelSpine.BodyBounds.size.y / 2, 0),
                        ownerUnit);
                }
            }

            // Large hero hits count toward tasks: 500 or more advances task 21, and 800 or more
            // advances task 22 as well.
            if (attacker != null && attacker.Kind == UnitKind2.Hero && actualDamage >= 500)
            {
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(21, 1);
                if (actualDamage >= 800)
                {
                    ModuleLocator.Get<PlayerData>().UpdateTaskProgress(22, 1);
                }
            }
            
            bool isHeadShot = false;
            // A surviving creep hit at full health may be killed outright. Below 100 BonusChance,
            // the roll uses Chance, and each miss raises BonusChance by Chance×(100−Chance)/100.
            // With Chance 20 that adds 16 per miss, reaching 112 after seven misses, so the next
            // qualifying hit is a sure kill. A head shot resets BonusChance to 0.
            if (ownerUnit.Kind == UnitKind2.Creep && !killed && wasFullHealth && attacker != null)
            {
                var headShot = attacker.FindComponent<HeadShotStats>();
                if (headShot != null)
                {
                    int bonusChance = headShot.BonusChance;

                    if (bonusChance < 100)
                    {
                        int chance = headShot.Chance;
                        killed = isHeadShot = (UnityEngine.Random.value < chance / 100.0f);
                        headShot.BonusChance = isHeadShot ? 0 : bonusChance + (int) (chance * (100 - chance) / 100.0f);
                    }
                    else
                    {
                        killed = isHeadShot = true;
                        headShot.BonusChance = 0;
                    }

                    if (isHeadShot)
                    {
                        // A head shot shakes the camera and places a pooled crit effect at the
                        // model's center, or at this object when it has no Spine model.
                        CameraController.Instance.Shake(2f, 0.0f, 1f, 0.15f, CameraController.ShakeType.Rotation);
                        var critEffect = AssetBundleManager.GetRecycledGameObject(
                            $"weapon/{"BulletCritEffect"}", true);
                        if (modelSpine)
                        {
                            critEffect.transform.position = modelSpine.Center;
                        }
                        else
                        {
                            critEffect.transform.position = transform.position;
                        }
                    }
                }
            }

            if (killed)
            {
                // A creep killed by a non-hero credits the attacker's owner as killer. If that
                // owner is still not a hero, an error is logged.
                var killer = attacker;
                if (controller.Unit.Kind == UnitKind2.Creep && attacker != null && attacker.Kind != UnitKind2.Hero)
                {
                    killer = attacker.Owner;
                    if (killer != null && killer.Kind != UnitKind2.Hero)
                    {
                        Debug.LogError("unknow attacker");
                    } 
                }
                
                // With a state machine, death goes through a Die event carrying the killer, with
                // the hit attached only when a bullet caused it. Without one, DeathComponent.Die
                // is called directly.
                if (stateMachine)
                {
                    if (damageInfo.Bullet != null)
                    {
                        stateMachine.HandleEvent(StateEvent2.Die, new KnockbackEventData
                        {
                            HitInfo = damageInfo,
                            Target = killer
                        });    
                    }
                    else
                    {
                        stateMachine.HandleEvent(StateEvent2.Die, new KnockbackEventData
                        {
                            HitInfo = null,
                            Target = killer
                        });
                    }
                }
                else
                {
                    GetComponent<DeathComponent>().Die(damageInfo.Bullet, killer, true);
                }

                // The attacker's abilities learn of the kill through TokenXray, plus TokenYankee
                // when the victim is on the creep team. One pooled args object serves both loops.
                var attackerModifier = attacker.GetSceneComponent<UnitModifierCmp>();
                if (attackerModifier)
                {
                    var args =
                        ObjectPool<UnitEventArgs>.Get().Initialize(controller.Unit);
                    attackerModifier.ForEach(ability =>
                    {
                        ability.RaiseEvent(ModifierTokens.TokenXray, args);
                    });
                    
                    if (controller.Unit.Team == UnitKind.Creep)
                    {
                        attackerModifier.ForEach(ability =>
                        {
                            ability.RaiseEvent(ModifierTokens.TokenYankee, args);
                        });
                    }
                    
                    ObjectPool<UnitEventArgs>.Release(args);
                }

                // Hero deaths are counted by attacker type: by a boss, or by a creep per game mode
                // plus a count keyed on the creep's rank.
                if (controller.Unit.Kind == UnitKind2.Hero)
                {
                    if (attacker.Kind == UnitKind2.Boss)
                    {
                        ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.KilledByBoss, 1);
                    }
                    else if (attacker.Kind == UnitKind2.Creep)
                    {
                        if (GameController.Instance.GameMode == GameMode.Normal)
                        {
                            ModuleLocator.Get<GameStatistics>()
                                .IncrementStat(StatType2.KilledByNormalCreep, 1);
                        }
                        else if (GameController.Instance.GameMode == GameMode.Hard)
                        {
                            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.KilledByHardCreep, 1);
                        }

                        ModuleLocator.Get<GameStatistics>().IncrementKeyedStat(attacker.Rank, 1);
                    }
                }

                if (attacker != null && attacker.Kind == UnitKind2.Hero &&
                    controller.Unit.Kind == UnitKind2.Destructible &&
                    controller.name.StartsWith("box"))
                {
                    ModuleLocator.Get<CollectionManager>().TrackAction20();
                }
            }
            else
            {
                // Survivors get a hurt reaction unless the hit carries fire or poison damage bits.
                if (stateMachine && (damageInfo.DamageType & (DamageKind.Fire | DamageKind.Poison)) == 0)
                {
                    stateMachine.HandleEvent(StateEvent2.Hurt, new DamageEventData
                    {
                        Source = attacker, HitInfo = damageInfo,
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// Steps run in order: percent alleviation, flat reduction, max cap, min floor, hero
        /// tracking, armor, then health. For example, 200 with alleviation 80 becomes 160,
        /// reduction 10 gives 150, and a max of 100 caps it at 100. actualDamage follows every step
        /// but armor, and HealthCmp may adjust it by ref.
        /// </summary>
        private bool ApplyDamage(float damage, bool showPopup, out float actualDamage,
            bool ignoreArmor = false, bool armorAddOne = false)
        {
            actualDamage = damage;
            if (damageAlleviation != null)
            {
                int percent = damageAlleviation.Value;
                damage = damage * percent / 100.0f;
                actualDamage = damage;
            }

            if (damageReduction != null)
            {
                damage -= damageReduction.Value;
                actualDamage = damage;
            }

            if (ownerUnit.HasStatus(UnitState2.MaxTakeDamage))
            {
                var maxTakeDamage = ownerUnit.FindComponent<MaxTakeDamage2>();
                if (damage > maxTakeDamage.Value)
                {
                    damage = maxTakeDamage.Value;
                    actualDamage = damage;
                }
            }

            if (ownerUnit.HasStatus(UnitState2.MinTakeDamage))
            {
                var minTakeDamage = ownerUnit.FindComponent<MinTakeDamage2>();
                if (damage < minTakeDamage.Value)
                {
                    damage = minTakeDamage.Value;
                    actualDamage = damage;
                }
            }

            // Hero damage is recorded before armor, so armor-absorbed damage is counted too,
            // truncated to an integer.
            if (controller.Unit.Kind == UnitKind2.Hero)
            {
                StatTracker.Instance.Add((int) damage);
                var gameController = GameController.Instance;
                if (gameController.GameMode == GameMode.Daily)
                {
                    gameController.RecoredDailyChallengeHeroReducedHealth((uint)(damage));
                }
            }

            if (hasArmor && !ignoreArmor && armor.Armor.ArmorValue + armor.Health.TempArmorValue > 0)
            {
                damage = armor.TakeDamage(damage, armorAddOne, false);
            }

            // Nothing left after armor, or a reduction that drove damage to zero or below, means
            // no health loss and no kill.
            if (damage <= 0)
            {
                return false;
            }
            bool died = health.TakeDamage(damage, showPopup, ref actualDamage);
            return died;
        }
    }
}

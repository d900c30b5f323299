/*
 * Spawns units at positions taken from the ability's resolved targets. Options that stay the same
 * across casts are read from config in the constructor, while unit name, count, lifetime and
 * attack value are re-read in OnCleanup, which Execute calls first. Execute picks a layout: a
 * circle around a single target, a stack on one target, round-robin over several targets, or one
 * unit per target. It either spawns at once or plays a pooled effect and spawns when that effect
 * stops. SpawnUnit then wires each unit: attack priority, lifetime, OnSpawn actions, death hooks,
 * event relays from the caster, an optional jump-in drop and OnDie actions.
 */
using System.Collections.Generic;
using UnityEngine;
using KVLib;
using Rebellion.AssetBundles;
using DG.Tweening;

namespace Rebellion.Abilities
{
    public sealed class SpawnUnitAbility : AbilityAction2
    {

        /// <summary>
        /// Set per cast by OnCleanup, either from UnitName or, when that does not convert and
        /// UnitId does, from the prefab in the creep data for that id.
        /// </summary>
        private string mUnitName;
        private int mUnitId;
        private string mSpawnAnimation;
        /// <summary>
        /// Stays null when config has no OnSpawn block, which is why every use checks for null
        /// first.
        /// </summary>
        private List<AbilityAction2> mOnSpawnAbilities;
        /// <summary>
        /// Stays null when config has no OnDie block; in that case no Died handler is attached to
        /// spawned units.
        /// </summary>
        private List<AbilityAction2> mOnDieSpawnAbilities;
        private string mModifierName;
        private bool mDieOnModifierDestroy;
        private bool mPhyDrop;
        /// <summary>
        /// Any value of zero or below makes Execute spawn one unit per resolved target instead of a
        /// fixed count.
        /// </summary>
        private int mUnitCount = -1;
        /// <summary>
        /// The circle layout is used only when this is above zero, the count is above zero and
        /// exactly one target resolves.
        /// </summary>
        private float mSpawnRadius = -1;
        /// <summary>
        /// Only values above zero give a spawned unit a LifeTimeCmp.
        /// </summary>
        private float mUnitLife = -1;
        private bool mDamageImmue;
        private int mModifyAttack = -1;
        private string mMainAbilityName;
        private bool mDieOnMainAbilityStart;
        /// <summary>
        /// Written onto every spawned unit's ModeHolder, replacing any mode the unit already had.
        /// </summary>
        ActionMode mAttackPriority = ActionMode.Normal;
        private bool mListenMasterHurt;
        private bool mListenMasterAbilityStartInCoolDown;
        private bool mIsCreep;
        private bool mIsRandomDir;
        /// <summary>
        /// Starts true, and only the config key IsAddToMap can change it; the value is passed to
        /// UnitSpawnMgr for every spawn.
        /// </summary>
        private bool mIsAddUnitToMap=true;

        /// <summary>
        /// Reads the options that do not change between casts; the values that can vary per cast
        /// are read in OnCleanup instead.
        /// </summary>
        public SpawnUnitAbility(string abilityName, KeyValue cfgData, AbilityBase owner) : base(abilityName, cfgData, owner)
        {

            ValueReader.ConvertFloat(cfgData["SpawnRadius"], ref mSpawnRadius);

            var kAttackPriority = cfgData["AttackPriority"];
            if (kAttackPriority != null)
            {
                mAttackPriority = TargetResolver.ParsePriority(kAttackPriority.Value);
            }

            var kOnSpawn = cfgData["OnSpawn"];
            if (kOnSpawn != null)
            {
                mOnSpawnAbilities = new List<AbilityAction2>();
                // Nested actions are loaded with this ability's context, so they resolve against
                // the same caster and can read the unitN entries that SpawnUnit stores there.
                TargetResolver.LoadComponents(kOnSpawn, mOnSpawnAbilities, context);
            }

            var kOnDie = cfgData["OnDie"];
            if (kOnDie != null)
            {
                mOnDieSpawnAbilities = new List<AbilityAction2>();
                TargetResolver.LoadComponents(kOnDie, mOnDieSpawnAbilities, context);
            }


            ValueReader.ConvertString(cfgData["SpawnAnimation"], ref mSpawnAnimation);
            ValueReader.ConvertString(cfgData["ModifierName"], ref mModifierName);
            ValueReader.ConvertBool(cfgData["DieOnModifierDestroy"], ref mDieOnModifierDestroy);
            ValueReader.ConvertBool(cfgData["PhyDrop"], ref mPhyDrop);
            ValueReader.ConvertBool(cfgData["DamageImmue"], ref mDamageImmue);
            ValueReader.ConvertBool(cfgData["DieOnMainAbilityStart"], ref mDieOnMainAbilityStart);
            ValueReader.ConvertString(cfgData["MainAbilityName"], ref mMainAbilityName);
            ValueReader.ConvertBool(cfgData["ListenMasterHurt"], ref mListenMasterHurt);
            ValueReader.ConvertBool(cfgData["ListenMasterAbilityStartInCoolDown"], ref mListenMasterAbilityStartInCoolDown);
            ValueReader.ConvertBool(cfgData["IsCreep"], ref mIsCreep);
            ValueReader.ConvertBool(cfgData["IsRandomDir"], ref mIsRandomDir);
            ValueReader.ConvertBool(cfgData["IsAddToMap"], ref mIsAddUnitToMap);
        }

        /// <summary>
        /// Re-reads per-cast values from data on every Execute. Because of the short-circuit,
        /// UnitId is read only when UnitName does not convert; when UnitName does convert, mUnitId
        /// keeps its previous value and is still passed to SpawnUnit.
        /// </summary>
        protected override void OnCleanup()
        {
            if (!ValueReader.ConvertString(data["UnitName"], ref mUnitName) &&
                ValueReader.ConvertInt(data["UnitId"], ref mUnitId))
            {
                var creepData = ConfigManager.Instance.GetCreepData(mUnitId);
                mUnitName = creepData.Prefab;
            }

            ValueReader.ConvertFloat(data["Duration"], ref mUnitLife);
            ValueReader.ConvertInt(data["UnitCount"], ref mUnitCount);
            ValueReader.ConvertInt(data["GrantAttack"], ref mModifyAttack);
        }

        public override void Execute(Unit2 intentCaster = null)
        {
            // Refreshes the per-cast values before targets are resolved, so every spawn in this
            // cast uses the current data.
            OnCleanup();
            // Pooled list, returned at the end of Execute. The deferred Stopped callbacks capture
            // only the effect, the caster and the counter, never this list, so returning it before
            // they fire does not change what they spawn.
            List<AbilityTarget> spawnInfos = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(spawnInfos, targetData, owner, context, intentCaster);

            var caster = context.GetCasterUnit();
            // Shared by every closure in this call. Immediate spawns are numbered in loop order;
            // deferred spawns are numbered in the order their effects stop.
            var spawnIdx = 0;
            if (mUnitCount > 0)
            {
                // A single target with a count gets mUnitCount units spread around it or stacked
                // on it. Zero or several targets go to the round-robin branch.
                if (spawnInfos.Count == 1)
                {
                    var spawnInfo = spawnInfos[0];
                    List<Vector2> spawnRandomPoss = null;
                    if (mSpawnRadius > 0)
                    {
                        // Faces right by default, or along the target unit's facing for a unit target.
                        // IsRandomDir overrides both.
                        var dir = Vector2.right;
                        if (spawnInfo.Kind == AbilityTarget.TargetKind.Unit)
                        {
                            dir = spawnInfo.TargetUnit.GetController().transform.right;
                        }

                        spawnRandomPoss = global::Utils.ListPool<Vector2>.Get();

                        if (mIsRandomDir)
                        {
                            dir = Random.insideUnitCircle;
                        }

                        // Fills spawnRandomPoss using the target position, dir, mSpawnRadius and
                        // mUnitCount; each resulting point is snapped to the map afterwards.
                        global::Utils.GeometryUtils.SpreadPointsOnCircle(spawnInfo.GetPosition(), dir, mSpawnRadius, mUnitCount, spawnRandomPoss, -1f);

                        if (string.IsNullOrEmpty(mSpawnAnimation))
                        {
                            foreach (var spawnRandomPos in spawnRandomPoss)
                            {
                                // Snaps each point to an empty spot in the current room; if none
                                // is found, the unit goes on the target itself. The target
                                // position is also passed as moveFrom, so with PhyDrop the unit
                                // starts there and jumps out to its point.
                                var mapPos = MapSystem.Instance2.FindPointEmpty(spawnRandomPos, MapSystem.Instance2.Maps.CurrentRoomIndex);
                                if (mapPos != null)
                                {
                                    SpawnUnit(spawnIdx++, caster, mapPos.Value, spawnInfo.GetPosition());
                                }
                                else
                                {
                                    SpawnUnit(spawnIdx++, caster, spawnInfo.GetPosition(), spawnInfo.GetPosition());
                                }
                            }
                        }
                        else
                        {
                            // The modifier is looked up once for the whole loop. Each iteration
                            // adds its own Removed handler, which cancels only that iteration's
                            // pending spawn.
                            var casterModifierCmp = caster.GetController().GetComponent<UnitModifierCmp>();
                            var casterModifier = casterModifierCmp.GetModifierByNameAndCaster(mModifierName, caster);

                            foreach (var spawnRandomPos in spawnRandomPoss)
                            {
                                // Read by the Stopped callback. It becomes false if the modifier
                                // is missing now or is removed before the effect finishes, and
                                // then no unit is spawned.
                                bool isValidSpawn = true;
                                if (mDieOnModifierDestroy)
                                {
                                    if (casterModifier == null)
                                    {
                                        Debug.LogError("can not find modifier:" + mModifierName);
                                        isValidSpawn = false;
                                    }
                                    else
                                    {
                                        casterModifier.Removed += (_, _) =>
                                        {
                                            isValidSpawn = false;
                                        };
                                    }
                                }

                                // The effect's position is read again when it stops, so the unit
                                // appears wherever the effect ended up.
                                var effect = AssetBundleManager.GetRecycledGameObject(mSpawnAnimation, true);
                                var mapPos = MapSystem.Instance2.FindPointEmpty(spawnRandomPos, MapSystem.Instance2.Maps.CurrentRoomIndex);
                                if (mapPos != null)
                                {
                                    effect.transform.position = mapPos.Value;
                                }
                                else
                                {
                                    effect.transform.position = spawnInfo.GetPosition();
                                }

                                var baseEffectCmp = effect.GetComponent<BaseEffect>();
                                baseEffectCmp.Play(false, -1f);

                                // Spawning waits for the effect to stop. No moveFrom is passed
                                // here, so a PhyDrop unit jumps in place.
                                baseEffectCmp.Stopped += () =>
                                {
                                    if (isValidSpawn)
                                    {
                                        SpawnUnit(spawnIdx++, caster, effect.transform.position);
                                    }
                                };
                            }
                        }

                        // The points can be returned now, because the callbacks read effect
                        // positions, not this list.
                        if (spawnRandomPoss != null)
                        {
                            global::Utils.ListPool<Vector2>.Free(spawnRandomPoss);
                        }
                    }
                    else
                    {
                        // Without a radius, all mUnitCount units share the target position. They
                        // are placed unadjusted when spawning at once, and snapped through
                        // AdjustPos when an effect plays.
                        if (string.IsNullOrEmpty(mSpawnAnimation))
                        {
                            for (var i = 0; i < mUnitCount; i++)
                            {
                                var basePos = spawnInfo.GetPosition();
                                SpawnUnit(spawnIdx++, caster, basePos);
                            }
                        }
                        else
                        {
                            var casterModifierCmp = caster.GetController().GetComponent<UnitModifierCmp>();
                            var casterModifier = casterModifierCmp.GetModifierByNameAndCaster(mModifierName, caster);

                            for (var i = 0; i < mUnitCount; i++)
                            {
                                bool isValidSpawn = true;
                                if (mDieOnModifierDestroy)
                                {
                                    if (casterModifier == null)
                                    {
                                        Debug.LogError("can not find modifier:" + mModifierName);
                                        isValidSpawn = false;
                                    }
                                    else
                                    {
                                        casterModifier.Removed += (_, _) =>
                                        {
                                            isValidSpawn = false;
                                        };
                                    }
                                }

                                var effect = AssetBundleManager.GetRecycledGameObject(mSpawnAnimation, true);
                                effect.transform.position = AdjustPos(spawnInfo.GetPosition());
                                var baseEffectCmp = effect.GetComponent<BaseEffect>();
                                baseEffectCmp.Play(false, -1f);

                                baseEffectCmp.Stopped += () =>
                                {
                                    if (isValidSpawn)
                                    {
                                        SpawnUnit(spawnIdx++, caster, effect.transform.position);
                                    }
                                };
                            }
                        }
                    }
                }
                else
                {
                    // Round-robin over targets: with 5 units and 2 targets, iterations 0 to 4 use
                    // targets 0,1,0,1,0.
                    var spawnInfoIdx = 0;
                    if (string.IsNullOrEmpty(mSpawnAnimation))
                    {
                        // The Count check ends the loop when no targets resolved, which avoids a
                        // modulo by zero below.
                        for (var i = 0; i < mUnitCount && spawnInfos.Count > 0; i++)
                        {
                            var basePos = spawnInfos[spawnInfoIdx++ % spawnInfos.Count].GetPosition();
                            SpawnUnit(spawnIdx++, caster, basePos);
                        }
                    }
                    else
                    {
                        var casterModifierCmp = caster.GetController().GetComponent<UnitModifierCmp>();
                        var casterModifier = casterModifierCmp.GetModifierByNameAndCaster(mModifierName, caster);

                        for (var i = 0; i < mUnitCount && spawnInfos.Count > 0; i++)
                        {
                            bool isValidSpawn = true;
                            if (mDieOnModifierDestroy)
                            {
                                if (casterModifier == null)
                                {
                                    Debug.LogError("can not find modifier:" + mModifierName);
                                    isValidSpawn = false;
                                }
                                else
                                {
                                    casterModifier.Removed += (_, _) =>
                                    {
                                        isValidSpawn = false;
                                    };
                                }
                            }

                            var basePos = spawnInfos[spawnInfoIdx++ % spawnInfos.Count].GetPosition();

                            var effect = AssetBundleManager.GetRecycledGameObject(mSpawnAnimation, true);
                            effect.transform.position = AdjustPos(basePos);
                            var baseEffectCmp = effect.GetComponent<BaseEffect>();
                            baseEffectCmp.Play(false, -1f);

                            baseEffectCmp.Stopped += () =>
                            {
                                if (isValidSpawn)
                                {
                                    SpawnUnit(spawnIdx++, caster, effect.transform.position);
                                }
                            };
                        }
                    }
                }
            }
            else
            {
                // No count is set, so one unit spawns per resolved target, and none when the list
                // is empty.
                if (string.IsNullOrEmpty(mSpawnAnimation))
                {
                    foreach (var spawnInfo in spawnInfos)
                    {
                        var basePos = spawnInfo.GetPosition();
                        SpawnUnit(spawnIdx++, caster, basePos);
                    }
                }
                else
                {
                    var casterModifierCmp = caster.GetController().GetComponent<UnitModifierCmp>();
                    var casterModifier = casterModifierCmp.GetModifierByNameAndCaster(mModifierName, caster);

                    foreach (var spawnInfo in spawnInfos)
                    {
                        bool isValidSpawn = true;
                        if (mDieOnModifierDestroy)
                        {
                            if (casterModifier == null)
                            {
                                Debug.LogError("can not find modifier:" + mModifierName);
                                isValidSpawn = false;
                            }
                            else
                            {
                                casterModifier.Removed += (_, _) =>
                                {
                                    isValidSpawn = false;
                                };
                            }
                        }

                        var effect = AssetBundleManager.GetRecycledGameObject(mSpawnAnimation, true);
                        effect.transform.position = AdjustPos(spawnInfo.GetPosition());
                        var baseEffectCmp = effect.GetComponent<BaseEffect>();
                        baseEffectCmp.Play(false, -1f);

                        baseEffectCmp.Stopped += () =>
                        {
                            if (isValidSpawn)
                            {
                                SpawnUnit(spawnIdx++, caster, effect.transform.position);
                            }
                        };
                    }
                }
            }

            global::Utils.ListPool<AbilityTarget>.Free(spawnInfos);
        }

        /// <summary>
        /// Creates one unit and wires all per-unit options. curSpawnIdx is a copy, so the increment
        /// below does not advance the caller's counter; it only names the context entry.
        /// </summary>
        private void SpawnUnit(int curSpawnIdx, Unit2 caster, Vector2 mapPos, Vector2? moveFrom = null)
        {
            UnitController unit = null;
            // With PhyDrop, the unit is created at moveFrom when one is given and later jumps to
            // mapPos; otherwise it is created directly at mapPos.
            if (mPhyDrop)
            {
                Vector2 freeFallBeginPoint = mapPos;
                if (moveFrom != null)
                {
                    freeFallBeginPoint = moveFrom.Value;
                }

                unit = UnitSpawnMgr.Instance.SpawnUnit(caster, mUnitId, mUnitName, freeFallBeginPoint,
                    mIsCreep, mIsAddUnitToMap, true);
            }
            else
            {
                unit = UnitSpawnMgr.Instance.SpawnUnit(caster, mUnitId, mUnitName, mapPos, mIsCreep, mIsAddUnitToMap, true);
            }

            // Adds a ModeHolder when the unit has none, or overwrites the existing one's mode.
            var priorityCmp = unit.Data.FindComponent<ModeHolder>();
            if (priorityCmp == null)
            {
                unit.Data.AddComponent(new ModeHolder(mAttackPriority));
            }
            else
            {
                priorityCmp.Mode = mAttackPriority;
            }

            if (mUnitLife > 0)
            {
                var lifeTimeCmp = ComponentExtensions.GetOrAddComponent<LifeTimeCmp>(unit.gameObject);
                lifeTimeCmp.Life = mUnitLife;
                lifeTimeCmp.StartLife();
            }

            // OnSpawn actions run with the new unit as their intent caster, before the death and
            // event hooks below are attached.
            CauseUnitSpawn(unit.Data);

            var dieCmp = unit.GetComponent<DeathComponent>();
            // Stores the unit under unit0, unit1 and so on in the shared context. Numbering
            // restarts with each Execute, so later casts reuse the same keys.
            context.Modifiers.Set($"unit{curSpawnIdx++}", unit);

            // Unlike the check in Execute, which skips the spawn, a missing modifier here kills
            // the unit right after it is created. A modifier that is present kills the unit when
            // it is removed.
            if (mDieOnModifierDestroy)
            {
                var modifier = caster.GetController().GetComponent<UnitModifierCmp>().GetModifierByNameAndCaster(mModifierName, caster);
                if (modifier == null)
                {
                    Debug.LogError("can not find modifier:" + mModifierName);
                    dieCmp.Die(null, null, true);
                }
                else
                {
                    modifier.Removed += (_, _) =>
                    {
                        dieCmp.Die(null, null, true);
                    };
                }
            }

            if (mDieOnMainAbilityStart)
            {
                // Kills the unit the next time the caster's ability named by mMainAbilityName
                // starts casting.
                caster.GetController().GetComponent<AbilityCmp>().GetAbilityByName(mMainAbilityName).CastStarted += (_, _) =>
                {
                    dieCmp.Die(null, null, true);
                };
            }

            var modifierCmp = unit.GetComponent<UnitModifierCmp>();

            if (mListenMasterHurt)
            {
                // Passes each hit the caster takes on to every modifier of the spawned unit as a
                // MarkerLima event. The pooled args are returned after all modifiers have handled
                // them.
                caster.GetController().GetComponent<HurtBaseCmp>().AfterDamage += (Unit2 entity, Rebellion.DamageInfo damage) =>
                {
                    var eventArgs = global::Utils.ObjectPool<UnitEventArgs>.Get().Initialize(unit.Data);
                    modifierCmp.ForEach((modifier) =>
                    {
                        modifier.RaiseEvent(ModifierTokens.MarkerLima, eventArgs);
                    });
                    global::Utils.ObjectPool<UnitEventArgs>.Free(eventArgs);
                };
            }

            if (mListenMasterAbilityStartInCoolDown)
            {
                // Same relay, triggered by each cast start of the owning ability and raising
                // MarkerMike.
                owner.CastStarted += (_, _) =>
                {
                    var eventArgs = global::Utils.ObjectPool<UnitEventArgs>.Get().Initialize(unit.Data);
                    modifierCmp.ForEach((modifier) =>
                    {
                        modifier.RaiseEvent(ModifierTokens.MarkerMike, eventArgs);
                    });
                    global::Utils.ObjectPool<UnitEventArgs>.Free(eventArgs);
                };
            }

            if (mPhyDrop)
            {
                unit.GetComponent<AiBrain>().enabled = false;
                // Jumps to mapPos with jump power 2, one jump, over 0.5 seconds. The AI brain
                // stays disabled until the tween completes, so it does not act during the jump.
                unit.transform.DOJump(mapPos, 2f, 1, 0.5f).OnComplete(() =>
                {
                    unit.GetComponent<AiBrain>().enabled = true;
                });
            }

            if (mDamageImmue)
            {
                unit.Data.AddStatus(UnitState2.DamageImmue);
            }
            
            if (mOnDieSpawnAbilities != null)
            {
                // OnDie actions run with the dead unit passed as their intent caster.
                dieCmp.Died += (deadUnit) =>
                {
                    foreach (var ability in mOnDieSpawnAbilities)
                    {
                        ability.Execute(deadUnit);
                    }
                };
            }
        }


        /// <summary>
        /// Runs each OnSpawn action once for the new unit; does nothing when config had no OnSpawn
        /// block.
        /// </summary>
        private void CauseUnitSpawn(Unit2 spawnedUnit)
        {
            if (mOnSpawnAbilities != null)
            {
                foreach (var ability in mOnSpawnAbilities)
                {
                    ability.Execute(spawnedUnit);
                }
            }
        }


        /// <summary>
        /// Snaps a point to an empty spot in whichever room contains it. With no grid, a point
        /// outside every room, or no empty spot found, the point is returned unchanged.
        /// </summary>
        private Vector2 AdjustPos(Vector2 curPos)
        {
            var mapSystem = MapSystem.Instance2;
            if (mapSystem.Maps.Grid == null)
                return curPos;

            var mapId = mapSystem.Maps.FindRoomAt(curPos);
            if (mapId != -1)
            {
                var newPos = mapSystem.FindPointEmpty(curPos, mapId);
                if (newPos != null) return newPos.Value;
            }

            return curPos;
        }


        /// <summary>
        /// Forwards initialization to the nested OnSpawn and OnDie actions that the constructor
        /// loaded.
        /// </summary>
        public override void Initialize()
        {
            if (mOnSpawnAbilities != null)
            {
                foreach (var ability in mOnSpawnAbilities)
                {
                    ability.Initialize();
                }
            }

            if (mOnDieSpawnAbilities != null)
            {
                foreach (var ability in mOnDieSpawnAbilities)
                {
                    ability.Initialize();
                }
            }
        }
    }
}

/*
 * Tracks the units this unit summons and boosts their damage from the summoner's SummonDamage2
 * property. SummonUnit records a summon, subscribes to its death so it drops out of the list, and
 * raises a MarkerDelta event on this unit's modifiers; SummonUnitDamageModify reapplies the boost
 * to every tracked summon. The list is cleared only when this unit is destroyed with gameOver set.
 */
using System.Collections.Generic;
using DG.Tweening;
using Rebellion.Abilities;
using UnityEngine;
using Utils;

namespace Rebellion
{
    public sealed class SummonCmp : UnitComponent, IDestroyListener
    {
        /// <summary>
        /// Returns the live list itself, so changes made by callers change the tracking.
        /// </summary>
        public List<Unit2> SummonedUnits => _summoned;
        private readonly List<Unit2> _summoned = new List<Unit2>();

        private UnitModifierCmp _UnitMCmp;

        protected override void Awake()
        {
            base.Awake();
            _UnitMCmp = GetComponent<UnitModifierCmp>();
        }

        public void OnDestroyed(Unit2 creator, bool gameOver)
        {
            if (!gameOver)
            {
                // Destruction outside game over keeps the list as it is.
                return;
            }
            _summoned.Clear();
        }

        public void SummonUnit(Unit2 unit)
        {
            var dieCmp = unit.GetSceneComponent<DeathComponent>();
            if (dieCmp)
            {
                // A summon without a DeathComponent stays in the list until game over.
                dieCmp.Died += OnSummonedDied;
            }

            _summoned.Add(unit);
            
            if(_UnitMCmp){
                // The pooled args go back to the pool right after ForEach, so they are valid only
                // during these modifier calls.
                var args=ObjectPool<UnitEventArgs>.Get().Initialize(unit);
                _UnitMCmp.ForEach(x=>x.RaiseEvent(ModifierTokens.MarkerDelta, args));
                ObjectPool<UnitEventArgs>.Release(args);
            }

            // The boost applies only when a controller exists and its unit is not active; a
            // missing controller or an active summoner returns here, and the next if repeats the
            // same test.
            if (!controller || controller.Data.IsActive)
            {
                return;
            }
            //召唤物伤害继承召唤者的属性 做额外的加成
            if (controller && !controller.Data.IsActive)
            {
                //读取属性 加成不为1时执行
                SummonDamage2 property = controller.GetProperty<SummonDamage2>();
                // A multiplier of 1 (100%) leaves damage unchanged, so no modifier is made.
                if (property != null && !Mathf.Approximately(property.Value, 1f))
                {
                    //创建一个modifier 添加到召唤物的组件上
                    var modifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                    if (modifierCmp)
                    {
                        // One modifier per summoner is looked up by name and caster, so calling
                        // again updates it instead of stacking a second one.
                        Ability2 unitModifier =
                            modifierCmp.GetModifierByNameAndCaster("summon_damage_increase",
                                controller.Data);
                        if (unitModifier == null)
                        {
                            unitModifier = new Ability2(controller.Data, unit,
                                "summon_damage_increase");
                            modifierCmp.AddModifier(unitModifier);
                        }

                        // The multiplier becomes a percent string: 1.5 gives "150", and the int
                        // cast truncates, so 1.234 gives "123".
                        unitModifier.SetProperty(StatType.Damage,
                            AbilityOperation.Percent, ((int)(property.Value * 100f)).ToString());
                        modifierCmp.UpdateModifier(unitModifier);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SummonUnit, this runs whenever this unit has a UnitModifierCmp, does not check
        /// IsActive and does not skip a value of 1, so it can set a 100% modifier. It reads
        /// controller without a null check.
        /// </summary>
        public void SummonUnitDamageModify() // 用于召唤物属性初始化时重新计算属性
        {
            if (_UnitMCmp)
            {
                SummonDamage2 property = controller.GetProperty<SummonDamage2>();
                if (property != null)
                {
                    foreach (var unit in _summoned)
                    {
                        var modifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
                        if (modifierCmp)
                        {
                            Ability2 unitModifier = modifierCmp.GetModifierByNameAndCaster("summon_damage_increase",
                                controller.Data);
                            if (unitModifier == null)
                            {
                                unitModifier = new Ability2(controller.Data, unit,
                                    "summon_damage_increase");
                                modifierCmp.AddModifier(unitModifier);
                            }

                            unitModifier.SetProperty(StatType.Damage,
                                AbilityOperation.Percent, ((int)(property.Value * 100f)).ToString());
                            modifierCmp.UpdateModifier(unitModifier);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes so the DeathComponent no longer calls back, then drops the summon from the
        /// list.
        /// </summary>
        private void OnSummonedDied(Unit2 unit)
        {
            unit.GetSceneComponent<DeathComponent>().Died -= OnSummonedDied;

            _summoned.Remove(unit);
        }
    }
}

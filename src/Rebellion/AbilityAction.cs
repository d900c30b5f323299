/*
 * Casts one of the agent's non-passive abilities, picked by position, at the current aim target.
 * Execute takes an index from ability_idx, or a random one when ability_idx is past the end of the
 * list. It then walks the abilities, counting only the non-passive ones, until it reaches that
 * position. The chosen ability is cast according to its targeting kind, after pending and cooldown
 * checks. Having no abilities, or never reaching the index, calls onFailure.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class AbilityAction : AiAction
    {
        public override void Execute(AiAgent data, float deltaTime)
        {
            int actionIndex = 0;
            var abilityCmp = data.Target.GetSceneComponent<AbilityCmp>();//可施放技能
            var state = data.Target.GetSceneComponent<StateMachineCmp>(); //表示是什么状态
            var movement = data.Target.GetSceneComponent<MovementCmp>(); //控制角色移动和node
            var input = data.Target.GetSceneComponent<InputCmp>(); //用于控制单位施放动作
            var model = data.Target.GetSceneComponent<ModelCmp>(); //角色模型内容
            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget; //要攻击的单位
            var abilities = abilityCmp.GetAbilities(); //能施放技能集合
            int idx = ability_idx; //技能集合索引
            // The random range covers Count, which includes passive abilities, while the loop
            // counts only non-passive ones. A random index can therefore pass the last castable
            // ability, and the call then ends in onFailure.
            if(idx >= abilities.Count) idx = Random.Range(0, abilities.Count); //如果索引号大于拥有技能数，就随机索引
            
            //如果技能数量为0个，回调失败函数，直接结束
            if( abilities.Count == 0)
            {
                if (data.Memory.onFailure != null) data.Memory.onFailure(data);
                return;
            }

            bool finded = false;//有没有施放技能
            //遍历所有能施放的技能
            foreach(var ability in abilities)
            {
                if(ability.IsPassive == true) continue;//被动技能跳过这次遍历
                // actionIndex advances only for non-passive abilities, so idx selects among those.
                // For example, with [passive, A, B] and idx 1, A is index 0 and B is chosen. The
                // default ability_idx of -1 matches nothing and falls through to onFailure.
                if(actionIndex++ != idx) continue;//不是选中的索引，就接着往下找
                
                finded = true; //发现有技能可以施放
                
                //如果是需要指定目标的技能
                if (ability.IsUnitTarget())
                {
                    //如果没有目标 || 目标死亡
                    if (target == null || target.IsActive) return;

                    if(ability.IsCastPending()) return; //技能正在等待施放
                    
                    //技能冷却中
                    if(ability.IsCoolingDown())
                    {
                        //施放技能运行状态 || 技能行为状态 || 移动状态为：AutoMove
                        if(state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.AbilityAction) || state.IsMovementState(UnitState.AutoMove))
                        {
                            return;
                        }
                        
                        // Reached only when the ability is on cooldown and the unit is not
                        // casting, in an ability action or auto-moving; that idle case is reported
                        // as failure.
                        if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                        return;
                    }
                    
                    //更改朝向，向技能释放方向
                    var bear = target.GetSceneComponent<ModelCmp>();
                    // If the target has no ModelCmp the facing update is skipped, but the cast
                    // below still goes ahead.
                    if(bear != null) {
                        var collision = GeometryUtil.ClosestPoint(model.WorldPosition, GeometryUtil.ToRect(bear.RootBounds));
                        movement.FacingDirection = collision.offset.normalized;
                    }

                    //启动施放技能
                    input.CastAbilityOnTarget(ability, target);
                    if(data.Target.Kind == UnitKind2.Creep)
                    {
                        Test_Ai(data);
                    }
                    return;
                }
                else if(ability.IsNoTarget())
                {
                    //技能冷却中
                    if(ability.IsCoolingDown())
                    {
                        //施放技能运行状态 || 技能行为状态 || 移动状态为：AutoMove
                        if(state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.AbilityAction) || state.IsMovementState(UnitState.AutoMove))
                        {
                            return;
                        }
                        
                        if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                        return;
                    }
                
                    //启动施放技能
                    input.CastAbilityNoTarget(ability);
                    
                    if(data.Target.Kind == UnitKind2.Creep)
                    {
                        Test_Ai(data);
                    }
                }
                else if (ability.IsPointTarget())
                {
                    if(target == null) return;                      //指定释放地点的技能没有目标返回
                    if(ability.IsCastPending()) return;             //技能正在等待施放
                    
                    //技能冷却中
                    if(ability.IsCoolingDown())
                    {
                        //施放技能运行状态 || 技能行为状态 || 移动状态为：AutoMove
                        if(state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.AbilityAction) || state.IsMovementState(UnitState.AutoMove))
                        {
                            return;
                        }
                        
                        if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                        return;
                    }
                    
                    //启动施放技能
                    input.CastAbilityOnPosition(ability, target.GetController().transform.position);
                    if(data.Target.Kind == UnitKind2.Creep)
                    {
                        Test_Ai(data);
                    }
                }
                
                // Only the first matching ability is handled. A selected ability that is none of
                // the three kinds also returns here, with no cast and no callback.
                return;
            }

            // finded stays false when idx never matched a non-passive ability.
            if (!finded)
            {
                if (data.Memory.onFailure != null) data.Memory.onFailure(data);
            }
        }

        /// <summary>
        /// Stays -1 unless the JSON sets "ability", and -1 selects no ability.
        /// </summary>
        private int ability_idx = -1;
        private int weapon_idx;
        
        
        /// <summary>
        /// Both keys are optional, and an absent key leaves its field at the default.
        /// </summary>
        public override void LoadParameters(JsonData jnode)
        {
            base.LoadParameters(jnode);
            JsonData data;

            if (jnode.TryGetValue("ability", out data))
            {
                this.ability_idx = (int)data;
            }

            if (jnode.TryGetValue("weapon", out data))
            {
                this.weapon_idx = (int)data;
            }
            
        }

        void Test_Ai(AiAgent data)
        {
            
        }
    }
}

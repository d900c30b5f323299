/*
 * Casts one ability, found by its configured name, from an AI agent's unit toward its current aim
 * target. Execute branches on how the ability is targeted. Unit-target abilities first turn the
 * unit toward the target, no-target abilities cast straight away, and point-target abilities cast
 * at the target's position. Each branch checks cooldown before casting and calls the agent
 * memory's onFailure only when the unit is otherwise idle. The name is read in LoadParameters.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class Ability2Action : AiAction
    {
        public override void Execute(AiAgent data, float deltaTime)
        {
            //其他和上面一样，只是技能的掉用是之行名称
            var ability = data.Target.GetSceneComponent<AbilityCmp>().GetAbilityByName(ability_name);
            // When the lookup gives null, the action does nothing this tick and raises no failure
            // callback.
            if(ability == null) return;
            
            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

        //施放目标技能
            if(ability.IsUnitTarget())
            {
                // Unit-target casting needs a current target, and without one the action returns
                // quietly; a cast that is already pending is not issued again.
                if(target == null) return;
                if(ability.IsCastPending())return; //技能正在等待施放
                
                var state = data.Target.GetSceneComponent<StateMachineCmp>();
                // Being on cooldown while the unit is casting, in an ability action or auto-moving
                // returns without a callback. Only an otherwise idle unit reports the cooldown as
                // failure.
                if(ability.IsCoolingDown())
                {
                    if(state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.AbilityAction) || state.IsMovementState(UnitState.AutoMove))
                    {
                        return;
                    }
                    
                    if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                    return;
                }
                

                
            //更改朝向，向技能释放方向
                var unit = data.Target.GetController();
                var model = unit.GetComponent<ModelCmp>();
                var bear = target.GetSceneComponent<ModelCmp>();
                var movement = unit.GetComponent<MovementCmp>();
                // ClosestPoint from this unit's world position to the target's root-bounds
                // rectangle gives an offset, and its normalized value becomes the facing
                // direction, so the unit faces the nearest edge of the target.
                var collision = GeometryUtil.ClosestPoint(model.WorldPosition, GeometryUtil.ToRect(bear.RootBounds));
                movement.FacingDirection = collision.offset.normalized;
                
                //施放技能
                var input = unit.GetComponent<InputCmp>(); 
                input.CastAbilityOnTarget(ability, target);
                if(data.Target.Kind == UnitKind2.Creep)
                {
                    PublicDealWithAiLogic(data);
                }
                return;
            }

        //施放无目标技能
            if(ability.IsNoTarget())
            {
                // This branch has no target null or pending check, so it casts even when the unit
                // has no aim target.
                var controller = data.Target.GetController();
                var fsm = controller.GetComponent<StateMachineCmp>();
                var input = controller.GetComponent<InputCmp>(); 
                
                if(ability.IsCoolingDown())
                {
                    if(fsm.IsFSMState(UnitState.CastAbility) || fsm.IsFSMState(UnitState.AbilityAction) || fsm.IsMovementState(UnitState.AutoMove))
                    {
                        return;
                    }
                    
                    if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                    return;
                }
                
                input.CastAbilityNoTarget(ability);
                
                if(data.Target.Kind == UnitKind2.Creep)
                {
                    PublicDealWithAiLogic(data);
                }
                return;
            }

        //施放指定地点技能
            if (ability.IsPointTarget())
            {
                if(target == null)return;//判断是否有目标
                if(ability.IsCastPending()) return; //技能正在等待施放时返回
                
                var state = data.Target.GetSceneComponent<StateMachineCmp>();
                //技能冷却中
                if(ability.IsCoolingDown())
                {
                    if(state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.AbilityAction) || state.IsMovementState(UnitState.AutoMove))
                    {
                        return;
                    }
                    
                    //回调
                    if(data.Memory.onFailure != null) data.Memory.onFailure(data);
                    return;
                }
                
                // The cast point is the target controller's transform position at the moment of
                // casting.
                var unit = data.Target.GetController();
                var input = unit.GetComponent<InputCmp>(); 
            
                //实行技能施放
                input.CastAbilityOnPosition(ability, target.GetController().transform.position);
                if(data.Target.Kind == UnitKind2.Creep)
                {
                    PublicDealWithAiLogic(data);
                }
            }
        }

        void PublicDealWithAiLogic(AiAgent data)
        {
        }
        
        /// <summary>
        /// Name used to look up the ability on every tick; only LoadParameters sets it.
        /// </summary>
        private string ability_name;
        
        /// <summary>
        /// Reads the name from the "ability" key of the node's JSON; the cast expects that entry to
        /// hold a string.
        /// </summary>
        public override void LoadParameters(JsonData jnode)
        {
            base.LoadParameters(jnode);
            JsonData data;
            jnode.TryGetValue("ability", out data);
            this.ability_name = (string)data;
        }
    }
}

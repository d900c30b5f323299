/*
 * Starts a basic attack with the configured weapon index when the agent's unit has an aim target.
 * With no target, or when AttackCmp refuses the attack and the unit is not already attacking, it
 * calls the agent memory's onFailure instead.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class AttackAction : AiAction
    {
      //MinAi 开启自动攻击
        public override void Execute(AiAgent data, float deltaTime)
        {
            var state = data.Target.GetSceneComponent<StateMachineCmp>();
            var movement = data.Target.GetSceneComponent<MovementCmp>();
            var input = data.Target.GetSceneComponent<InputCmp>();
            var model = data.Target.GetSceneComponent<ModelCmp>();
            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget; //要攻击的单位
            var attack = data.Target.GetSceneComponent<AttackCmp>(); //可施放普通攻击的ab判断

            if (target != null)
            {
                //如果不可以发起攻击
                if(!attack.CanAttack())
                {
                    // A refused attack while the unit is already in the Attack state counts as the
                    // attack in progress rather than a failure.
                    if(state.IsFSMState(UnitState.Attack)) return;
                    if(data.Memory.onFailure != null)data.Memory.onFailure(data);
                    return;
                }

                //如果可以发起攻击
                input.Attack(weapon_idx);//使用普通攻击ab
                // The attack input is issued before the creep-only step, and the method returns so
                // the failure call at the end is skipped.
                if(data.Target.Kind == UnitKind2.Creep)
                {
                    PublicDealWithAiLogic(data);
                }
                return;
            }

            if(data.Memory.onFailure != null)data.Memory.onFailure(data);
        }

        /// <summary>
        /// Defaults to 0 when the node has no "weapon" key.
        /// </summary>
        private int weapon_idx;
        
        public override void LoadParameters(JsonData jnode)
        {
            base.LoadParameters(jnode);
            JsonData data;

            if (jnode.TryGetValue("weapon", out data))
            {
                this.weapon_idx = (int)data;
            }
        }
        
        void PublicDealWithAiLogic(AiAgent data)
        {
        }
    }
}

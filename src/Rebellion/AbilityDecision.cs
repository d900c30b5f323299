/*
 * Gates an ability branch of the AI tree. CanRun reports whether the configured non-passive
 * ability can be used now against the current aim target. It refuses while the unit is attacking,
 * in an ability action, casting or hurt. Otherwise it asks the chosen ability's own CanDoAbility,
 * using the overload that fits the ability's targeting kind.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class AbilityDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent data, float deltaTime)
        {
            var model = data.Target.GetController();
            var state = (model).GetComponent<StateMachineCmp>();//显示是不是某个状态
            
            // While the unit is in any of these four states, no new ability is started.
            if(state.IsFSMState(UnitState.Attack) || state.IsFSMState(UnitState.AbilityAction) || state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.Hurt))
            return false;
            
            int actionIndex = 0;
            var abilityCmp = data.Target.GetSceneComponent<AbilityCmp>();
            
            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            foreach(var ability in abilityCmp.GetAbilities())
            {
                if(ability.IsPassive == true)continue;
                // Only the ability_idx-th non-passive ability is tested, and the return false
                // below stops the loop at it. An index past the end also gives false.
                if(actionIndex++ != ability_idx) continue;// ability_idx是判断是第几个ability



                // Unit and point kinds need a target, and they pass either the target itself or
                // the target controller's position; the no-target kind needs nothing.
                if(target != null && ability.IsUnitTarget() && ability.CanDoAbility(target, true))return true;
                //是否在释放范围，方法有三种不同情况：指定目标，自己为中心，指定地点
                if(ability.IsNoTarget() && ability.CanDoAbility())return true;
                if(target != null && ability.IsPointTarget() && ability.CanDoAbility(target.GetController().transform.position, true))return true;
                
                return false;
            }

            return false;
        }

        int ability_idx;
        /// <summary>
        /// The "ability" entry is cast to int directly, without checking whether TryGetValue found
        /// it.
        /// </summary>
        public override void LoadFromJson(JsonData jnode)
        {
            base.LoadFromJson(jnode);
            JsonData data;
            jnode.TryGetValue("ability", out data);
            this.ability_idx = (int)data;
        }
    }
}

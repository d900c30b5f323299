/*
 * A trap that, once its unit is set up at runtime, copies its four inspector timings into the
 * first ability of its AbilityCmp under the keys delay, onduration, offduration and totalduration.
 */
using KVLib;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class SimpleTrapCmp : TrapCmp
    {
        [InspectorText("延时")]
        public float Delay = 0.0f;
        [InspectorText("开启时间")]
        public float OnDuration = 1f;
        [InspectorText("关闭时间")]
        public float OffDuration = 1f;
        [InspectorText("总时间")]
        public float TotalDuration = 3f;

        private AbilityCmp _Abilities;
        
        protected override void Awake()
        {
            base.Awake();
            _Abilities=GetComponent<AbilityCmp>();
        }

        public override void SetUnit(int level, UnitKind team)
        {
            // The base TrapCmp runs in edit mode too, so this return keeps the editor from
            // building the unit or touching abilities.
            if(!Application.isPlaying){
                return;
            }
            base.SetUnit(level,team);
            // The base call must have loaded at least one ability, or indexing the empty list
            // throws. The values are written even when base.SetUnit returned early because the
            // unit was already set.
            Ability3 ability=_Abilities.GetAbilities()[0];
            
            ability.SetSpecialValue("delay", Delay);
            ability.SetSpecialValue("onduration", OnDuration);
            ability.SetSpecialValue("offduration", OffDuration);
            ability.SetSpecialValue("totalduration", TotalDuration);
        }
    }
}

/*
 * Freezes a named guide target in place. It stops the unit's movement, sets it idle, turns off its
 * input and sets a stun state, then completes at once.
 */
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class ImmobilizeTargetStep : GuideOperator
    {
        private string _targetName;

        public ImmobilizeTargetStep(KeyValue kv) : base(kv)
        {
            var t = kv["TargetName"];
            _targetName = t.Value;
        }

        public override void Execute()
        {
            var tp = GameGuide.Instance;
            var target = tp.GetTarget(_targetName);
            var tropType = tp.GetTargetType(_targetName);

            // Targets that are neither Hero nor Creep match no case and do not complete the step.
            switch (tropType)
            {
                case GuideTargetType.Hero:
                    ImmobilizeHero(target);
                    break;
                case GuideTargetType.Creep:
                    ImmobilizeCreep(target);
                    break;
            }
        }

        void ImmobilizeHero(GameObject target)
        {
            var input = target.GetComponent<InputCmp>();
            input.Stand();
            input.Idle();
            input.EnableInput = false;
            target.GetComponent<UnitController>().SetState(UnitState2.Stun);
            Complete();
        }

        private void ImmobilizeCreep(GameObject target)
        {
            var input = target.GetComponent<InputCmp>();
            input.Stand();
            input.Idle();
            input.EnableInput = false;
            // Creeps get damage, fire, poison, ice and knockback immunity flags together with
            // stun, passed as one combined value; heroes get stun only.
            target.GetComponent<UnitController>()
                .SetState(UnitState2.DamageImmue | UnitState2.Stun | UnitState2.FireImmune | UnitState2.PoisonImmune |
                          UnitState2.IceImmune | UnitState2.KnockBackImmune);
            Complete();
        }
    }
}

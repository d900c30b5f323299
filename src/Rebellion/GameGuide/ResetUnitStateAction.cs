/*
 * Releases a frozen guide target. It looks up the named object and its registered type, clears the
 * unit's blocking states, turns its input back on and completes the step.
 */
using UnityEngine;
using KVLib;

namespace Rebellion.GameGuide
{
    public class ResetUnitStateAction : GuideOperator
    {
        string mTargetName;

        public ResetUnitStateAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["TargetName"];
            mTargetName = kv.Value;
        }

        public override void Execute()
        {
            GameGuide gameGuide = GameGuide.Instance;
            GameObject target = gameGuide.GetTarget(mTargetName);
            // Only Hero and Creep targets are handled; the reset and the Complete call happen
            // inside each branch.
            switch (gameGuide.GetTargetType(mTargetName))
            {
                case GuideTargetType.Hero:
                    UnFreezingHero(target);
                    break;
                case GuideTargetType.Creep:
                    UnFreezingCreap(target);
                    break;
            }
        }

        void UnFreezingHero(GameObject target)
        {
            target.GetComponent<UnitController>().ResetState(UnitState2.Stun);
            target.GetComponent<InputCmp>().EnableInput = true;
            Complete();
        }

        void UnFreezingCreap(GameObject target)
        {
            // The flags are combined with a bitwise OR, so one call clears damage immunity, stun
            // and knockback immunity together. A hero only has its stun cleared.
            target.GetComponent<UnitController>().ResetState(UnitState2.DamageImmue | UnitState2.Stun | UnitState2.KnockBackImmune);
            target.GetComponent<InputCmp>().EnableInput = true;
            Complete();
        }
    }
}

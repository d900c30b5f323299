/*
 * Casts a unit's ability as a state. CanEnter rejects stunned units, then checks the ability in
 * the AbilityEventData against name-specific rules, cooldown and target kind. It stores the
 * ability, target unit and point only when casting is allowed. Enter stops movement, raises a
 * modifier event, turns the model toward any target and starts the matching cast. When the cast
 * promise resolves, FinishCastAbility is sent whatever its result flag.
 */
using Promises;
using UnityEngine.Playables;
using UnityEngine;
using Rebellion.Abilities;

namespace Rebellion
{
    public class CastAbilityState : State
    {
        Unit2 mUnit;
        Ability3 mAbility;
        Unit2 mTarget;
        Vector2 mPos;
        StateMachineCmp mSmif;
        UnitModifierCmp mModifierCmp;
        MovementCmp mMovementCmp;
        ModelCmp mModel;

        public CastAbilityState(Unit2 unit)
        {
            stateId = UnitState.CastAbility;
            mUnit = unit;
            mSmif = unit.GetSceneComponent<StateMachineCmp>();
            mModifierCmp = unit.GetSceneComponent<UnitModifierCmp>();
            mMovementCmp = unit.GetSceneComponent<MovementCmp>();
            mModel = unit.GetSceneComponent<ModelCmp>();
        }

        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var canCast = true;
            if (mUnit.HasStatus(UnitState2.Stun))
            {
                canCast = false;
            }
            else
            {
                // The event's Caster field serves as the target unit for unit-targeted casts.
                var pd = dt as AbilityEventData;
                var ability = pd.Skill;
                // Checks run in order and the first match decides. A double-hero berserker ability
                // needs its own check, a cooling-down ability is refused, and swordsman_raid on
                // cooldown also stops the current dash before being refused.
                if (ability.AbilityName == "berserker_double_hero" && !BerserkerAbility.CanCastDoubleHero(ability))
                {
                    canCast = false;
                }
                else if (ability.AbilityName != "swordsman_raid" && ability.IsCoolingDown())
                {
                    canCast = false;
                }
                else if (ability.AbilityName == "swordsman_raid" && ability.IsCoolingDown())
                {
                    SwordsmanAbility.StopDash();
                    canCast = false;
                }
                else if (ability.IsNoTarget())
                {
                    canCast = ability.CanDoAbility();
                }
                else if (ability.IsUnitTarget())
                {
                    canCast = ability.CanDoAbility(pd.Caster, false);
                }
                else if (ability.IsPointTarget())
                {
                    canCast = ability.CanDoAbility(pd.TargetPoint, false);
                }
            }
            if (canCast)
            {
                var pd = dt as AbilityEventData;
                mAbility = pd.Skill;
                mTarget = pd.Caster;
                mPos = pd.TargetPoint;
            }
            return canCast;
        }

        public override void Enter()
        {
            //  施法不能移动，直接停止
            isActive = true;
            mMovementCmp.StopMove();

            if (mAbility.IsNoTarget())
            {
                ReleaseBuff();
                mAbility.CastNoTarget().Then(OnComplete_Self);
            }
            else if (mAbility.IsUnitTarget())
            {
                ReleaseBuff();
                // The vector runs from the model to the target's controller, so Flip receives the
                // direction toward the target.
                var dir = mTarget.GetController().transform.position - mModel.transform.position;
                mModel.Flip(dir);
                mAbility.CastOnUnit(mTarget).Then(OnComplete_Target);
            }
            else if (mAbility.IsPointTarget())
            {
                ReleaseBuff();
                mModel.Flip(mPos - (Vector2)mModel.transform.position);
                mAbility.CastAtPoint(mPos).Then(OnComplete_Pos);
            }
        }

        void ReleaseBuff()
        {
            // Each modifier on the unit receives the TokenMike event before the cast starts.
            mModifierCmp.ForEach(obj => obj.RaiseEvent(ModifierTokens.TokenMike));
        }

        /// <summary>
        /// The three completion handlers are identical and ignore bComplete, so a false result ends
        /// the state just as true does.
        /// </summary>
        private void OnComplete_Self(bool bComplete)
        {
            mSmif.HandleEvent(StateEvent2.FinishCastAbility, PlayAnimData.Default);
        }

        private void OnComplete_Target(bool bComplete)
        {
            mSmif.HandleEvent(StateEvent2.FinishCastAbility, PlayAnimData.Default);
        }

        private void OnComplete_Pos(bool bComplete)
        {
            mSmif.HandleEvent(StateEvent2.FinishCastAbility, PlayAnimData.Default);
        }
    }
}

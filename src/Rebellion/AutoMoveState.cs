/*
 * Moves a unit along its facing direction at a fixed speed for a fixed time. CanEnter refuses dead
 * units and units whose MovementCmp cannot move; otherwise it stores speed, duration and the
 * completion callback from the CastEventData. Each Update counts the timer down, moves the unit,
 * and once time runs out sends FinishAutoMove and calls the callback with true. TryExit refuses
 * while time remains. The rank-10000 hero may steer, within 60 degrees of its facing at entry.
 */
using System;
using UnityEngine;
using Promises;
namespace Rebellion
{
    public class AutoMoveState : State
    {
        /// <summary>
        /// Despite the name, this holds seconds remaining: it is set from the event's Duration and
        /// reduced by Time.deltaTime each Update.
        /// </summary>
        float mFramesLeft;
        float mMoveSpeed;
        Vector2 mMoveDir;
        Vector2 mOriginMoveDir;
        System.Action<bool> mAutoMoveFinished;  //true 主动正常结束
        MovementCmp mMovementCmp;
        Unit2 mUnit;
        ModelSpineCmp mModelSpine;

        StateMachineCmp mSmif;
        const float TURN_ANGLE_SPEED = 60;
        public AutoMoveState(Unit2 unit)
        {
            stateId = UnitState.AutoMove;
            mUnit = unit;
            mMovementCmp = unit.GetSceneComponent<MovementCmp>();
            mModelSpine = unit.GetSceneComponent<ModelSpineCmp>();
            mSmif = mUnit.GetSceneComponent<StateMachineCmp>();
        }

        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var canMove = true;
            if (mSmif.IsFSMState(UnitState.Die))
            {
                canMove = false;
            }
            else
            {
                canMove = mMovementCmp.CanMove();
            }
            if (canMove)
            {
                var pd = dt as CastEventData;
                mMoveSpeed = pd.Speed;
                mFramesLeft = pd.Duration;
                mAutoMoveFinished = pd.OnComplete;
            }

            return canMove;
        }

        public override void Enter()
        {
            isActive = true;
            mMoveDir = mMovementCmp.FacingDirection;
            mOriginMoveDir = mMoveDir;
        }

        public override bool TryExit()
        {
            if (mFramesLeft > 0)
            {
                return false;
            }
            isActive = false;
            return true;
        }

        public override void Update()
        {
            mFramesLeft -= Time.deltaTime;
            var unit = GameController.Instance.HeroEntity;

            // Steering applies only when this state's unit is the current hero entity and that
            // hero's rank is 10000.
            if (unit.Rank == 10000 && mMovementCmp.Controller.Data == unit)
            {
                var moveDir = mMovementCmp.FacingDirection;

                var angle = global::Utils.GeometryUtils.SignedAngleBetween(moveDir, mOriginMoveDir);
                // If the signed angle is above 60, the entry direction is rotated by -60 degrees
                // about z; if it is below -60, by +60. Within that range the current facing is
                // used unchanged.
                if (angle > TURN_ANGLE_SPEED)
                {
                    moveDir = Quaternion.Euler(new Vector3(0, 0, -TURN_ANGLE_SPEED)) * mOriginMoveDir;
                }
                else if (angle < -TURN_ANGLE_SPEED)
                {
                    moveDir = Quaternion.Euler(new Vector3(0, 0, TURN_ANGLE_SPEED)) * mOriginMoveDir;
                }

                mMoveDir = moveDir;
            }

            mMovementCmp.Move(mMoveDir, mMoveSpeed, false, 1f);

            // The move finishes on the first frame the timer drops strictly below zero.
            if (mFramesLeft < 0)
            {
                mSmif.HandleMovementEvent(StateEvent2.FinishAutoMove, new PlayAnimData { PlayAnim = false });
                if (mAutoMoveFinished != null)
                    mAutoMoveFinished(true);
            }
        }

        /// <summary>
        /// Zeroing the timer lets the next TryExit succeed.
        /// </summary>
        public override void Cleanup()
        {
            mAutoMoveFinished = null;
            mFramesLeft = 0;
        }
    }
}

/*
 * Drives an AI agent through a short scripted dodge around its current aim target, using one of
 * three move patterns chosen by style. Execute checks that the unit has an aim component. The
 * chosen pattern then reads both units' world positions and divides the distance field by the
 * Speed2 value to get a leg duration. It chains timed MoveByTime legs through promises, skipping
 * the remaining legs once the action goes inactive. If the action is still active when the last
 * leg ends, it reports through the memory's OnFail callback. LoadParameters must run first so that
 * style and distance come from JSON.
 */
using Geometry;
using Rebellion.Abilities;
using System;
using UnityEngine;

namespace Rebellion
{
    public class DeceptiveMoveAction : AiAction
    {
        //The type of dash to perform
        private int style;
        public override void Execute(AiAgent agent, float deltaTime)
        {
            // Without an aim component there can be no target to dodge around, so the action
            // reports through OnFail at once.
            if (agent.Target.GetSceneComponent<AimTargetCmp>() == null)
            {
                if(agent.Memory.OnFail != null)
                    agent.Memory.OnFail(agent);
                return;
            }

            // Styles other than 0, 1 or 2 fall through and do nothing for this tick.
            switch (style)
            {
                case 0:
                    StrafeRightLeftDown(agent);
                    break;
                case 1:
                    StrafeUpDown(agent);
                    break;
                case 2:
                    MoveTowards(agent);
                    break;
            }
        }

        /// <summary>
        /// This is the leg distance, read from the "off" key and defaulting to 1. Every pattern
        /// divides it by the Speed2 value to get the time per leg, so distance 1 at speed 2 gives
        /// 0.5.
        /// </summary>
        private float distance = 1f;
        private void StrafeRightLeftDown(AiAgent agent)
        {
            var m = agent.Target.GetSceneComponent<ModelCmp>();
            var mv = agent.Target.GetSceneComponent<MovementCmp>();

            var t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            if (t == null)
            {
                if(agent.Memory.OnFail != null)
                    agent.Memory.OnFail(agent);
                return;
            }

            var tm = t.GetSceneComponent<ModelCmp>();
            Vector2 trueDirection = tm.WorldPosition - m.WorldPosition;
            Vector2 direction = Vector2.zero;

            // This turns the unit vector towards the target by +90 degrees, so it points sideways
            // along the line between the two units.
            direction = ROTATE90 * trueDirection.normalized;

            var spp = agent.Target.FindComponent<Speed2>();
            float length = distance / spp.Value;

            // Taking the vector towards the target as (1,0), the three legs head at -90 degrees
            // for 2L, at 135 degrees for about sqrt(2)L, and at 0 degrees (back towards the
            // target) for L. At a steady speed the sum is (0,-2)+(-1,1)+(1,0)=(0,-1), so the unit
            // ends one leg to the side. Each Then resolves false instead of moving once IsActive
            // is false.
            mv.MoveByTime(-direction, 2f * length)
                .Then(__ => !IsActive ? Promises.Promise2<bool>.Resolved(false) : mv.MoveByTime(ROTATE45 * direction, 1.414213f * length))
                .Then(__ => !IsActive ? Promises.Promise2<bool>.Resolved(false) : mv.MoveByTime(ROTATE90 * -direction, length))
                .Done(result =>
                {
                    if (!IsActive)
                        return;

                    if (agent.Memory.OnFail != null)
                        agent.Memory.OnFail(agent);
                });
        }

        private void StrafeUpDown(AiAgent agent)
        {
            var m = agent.Target.GetSceneComponent<ModelCmp>();
            var mv = agent.Target.GetSceneComponent<MovementCmp>();

            var t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            if (t == null)
            {
                if(agent.Memory.OnFail != null)
                    agent.Memory.OnFail(agent);
                return;
            }

            var tm = t.GetSceneComponent<ModelCmp>();
            // This points away from the target, which is the opposite sense to
            // StrafeRightLeftDown.
            Vector2 trueDirection = m.WorldPosition - tm.WorldPosition;
            Vector2 direction = Vector2.zero;

            direction = ROTATE30 * trueDirection.normalized;

            var spp = agent.Target.FindComponent<Speed2>();
            float length = distance / spp.Value;

            // Taking the away vector as (1,0), the legs head at 30, -90 and 150 degrees for the
            // same time each. Those headings are 120 degrees apart, so at a steady speed the three
            // moves cancel and the unit returns to where it started.
            mv.MoveByTime(direction, length)
                .Then(__ => !IsActive ? Promises.Promise2<bool>.Resolved(false) : mv.MoveByTime(ROTATE60 * -direction, length))
                .Then(__ => !IsActive ? Promises.Promise2<bool>.Resolved(false) : mv.MoveByTime(ROTATE60 * (ROTATE60 * direction), length))
                .Done(result =>
                {
                    if (!IsActive)
                        return;

                    if (agent.Memory.OnFail != null)
                        agent.Memory.OnFail(agent);
                });
        }

        private void MoveTowards(AiAgent agent)
        {
            var m = agent.Target.GetSceneComponent<ModelCmp>();
            var mv = agent.Target.GetSceneComponent<MovementCmp>();

            var t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            if (t == null)
            {
                if(agent.Memory.OnFail != null)
                    agent.Memory.OnFail(agent);
                return;
            }

            var tm = t.GetSceneComponent<ModelCmp>();
            Vector2 direction = ((Vector2)tm.WorldPosition - (Vector2)m.WorldPosition).normalized;

            var spp = agent.Target.FindComponent<Speed2>();
            float length = distance / spp.Value;

            // This lunges towards the target for one leg and then backs off for the same time, for
            // a net offset of zero at a steady speed.
            mv.MoveByTime(direction, length)
                .Then(__ => !IsActive ? Promises.Promise2<bool>.Resolved(false) : mv.MoveByTime(-direction, length))
                .Done(result =>
                {
                    if (!IsActive)
                        return;

                    if (agent.Memory.OnFail != null)
                        agent.Memory.OnFail(agent);
                });
        }

        public override void SetActive(AiAgent agent, bool active)
        {
            base.SetActive(agent, active);

            // Deactivation calls ToggleFlip with true and halts any leg still in progress. The
            // promise chain then sees IsActive false and stops.
            if (!active)
            {
                agent.Target.GetSceneComponent<ModelCmp>().ToggleFlip(agent.Tag, true);
                agent.Target.GetSceneComponent<MovementCmp>().StopMove();
                return;
            }

            var t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            // On activation with a target, this calls ToggleFlip with false on the spine model and
            // passes it the offset to the target's controller transform.
            if (t != null)
            {
                var spin = agent.Target.GetSceneComponent<ModelSpineCmp>();
                spin.ToggleFlip(agent.Tag, false);
                spin.Move(t.GetController().transform.position - spin.transform.position);
            }
        }

        public override void OnEnter(AiAgent agent)
        {
            base.OnEnter(agent);

            // This resets IsFinished on every entry, so a finished state from a previous run does
            // not carry over.
            IsFinished = false;
        }

        private static readonly Quaternion ROTATE90 = Quaternion.Euler(0f, 0f, 90f);
        private static readonly Quaternion ROTATE45 = Quaternion.Euler(0f, 0f, 45f);
        private static readonly Quaternion ROTATE60 = Quaternion.Euler(0f, 0f, 60f);
        private static readonly Quaternion ROTATE30 = Quaternion.Euler(0f, 0f, 30f);

        public override void LoadParameters(LitJson.JsonData json)
        {
            base.LoadParameters(json);

            LitJson.JsonData data;
            // A missing "off" or "style" key leaves the current value in place, which starts as
            // distance 1 and style 0.
            if (json.TryGetValue("off", out data))
                distance = data.ToFloat();

            if (json.TryGetValue("style", out data))
                style = (int)data;
        }
    }
}

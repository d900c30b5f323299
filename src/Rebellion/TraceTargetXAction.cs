/*
 * Each update moves the agent along the x axis toward its current aim target and finishes the
 * action when no movement is needed. It finishes early when there is no target, or when the target
 * is outside the SearchTarget radius. Distance is measured to the nearest point of the target's
 * root bounds. Direction comes from the centre of those bounds. Deactivating the action calls
 * Stand on the input component.
 */
using System;
using Geometry;

namespace Rebellion
{
    public class TraceTargetXAction : AiAction
    {
        public override void Update(AiAgent agent, float deltaTime)
        {
            var targetCmp = agent.Target.GetSceneComponent<AimTargetCmp>();
            var target = targetCmp.CurrentTarget;
            if (target == null)
            {
                if (agent.Memory.OnActionFinished != null)
                    agent.Memory.OnActionFinished(agent);
                return;
            }

            var transform = (agent.Target.GetController() as UnityEngine.Component);
            var modelCmp = target.GetSceneComponent<ModelCmp>();
            
            // This offset is used only for the range test below. Steering uses the centre of the
            // bounds.
            var toTarget = GeometryUtil.ClosestPoint((UnityEngine.Vector2)transform.transform.position, GeometryUtil.ToRect(modelCmp.RootBounds));
            
            var targetX = modelCmp.RootBounds.center.x;
            var selfX = transform.transform.position.x;

            var needMove = false;
            var faceDir = UnityEngine.Vector2.right;
            // There is a 0.2 unit dead zone. For example, with targetX 5.1 and selfX 5.0 the gap
            // of 0.1 causes no move and the action finishes. With targetX 5.5, the gap of 0.5
            // moves the agent right.
            if (UnityEngine.Mathf.Abs(targetX - selfX) > 0.2f)
            {
                needMove = true;
                if (targetX - selfX > 0)
                    faceDir = UnityEngine.Vector2.right;
                else
                    faceDir = UnityEngine.Vector2.left;
            }

            var searchTargetComp = agent.Target.GetSceneComponent<SearchTarget>();
            
            // Squared lengths are compared. With Radius 3, an offset of (2, 2) has sqrMagnitude 8,
            // which is under 9, so the target is kept.
            if (toTarget.Offset.sqrMagnitude > UnityEngine.Mathf.Pow(searchTargetComp.Radius, 2))
            {
                // The target is cleared before finishing, so the next update or decision sees no
                // target.
                targetCmp.CurrentTarget = null;
                if (agent.Memory.OnActionFinished != null)
                    agent.Memory.OnActionFinished(agent);
            }
            else if(needMove)
                agent.Target.GetSceneComponent<InputCmp>().Move(faceDir);
            else if(agent.Memory.OnActionFinished != null)
                agent.Memory.OnActionFinished(agent);
        }

        public override void SetActive(AiAgent agent, bool isActive)
        {
            base.SetActive(agent, isActive);
            // Stand is called only on deactivation. Activation leaves the input unchanged.
            if (isActive == false)
                agent.Target.GetSceneComponent<InputCmp>().Stand();
        }
    }
}

/*
 * Moves the unit away from its aim target until it is out of search range or blocked. Execute
 * finds the closest point on the target's root bounds. It drops the target and reports finished
 * when that point is beyond the SearchTarget radius, or when the unit's collider already overlaps,
 * or would hit within 0.5 units, an object- or bullet-layer collider. Otherwise it issues a move
 * opposite the offset and stays running.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 离开目标
    /// </summary>
    public class LeaveTargetAction : AiAction
    {
        public override void Execute(AiAgent info, float deltaTime)
        {
            AimTargetCmp aimCmp = info.Target.GetSceneComponent<AimTargetCmp>();
            Unit2 target = aimCmp.CurrentTarget;
            if (target != null)
            {
                var unit = info.Target.GetController();
                var model = target.GetSceneComponent<ModelCmp>();
                var point = GeometryUtil.ToRect(model.RootBounds);
                var center = GeometryUtil.ClosestPoint(unit.transform.position, point);
                var distance = center.Offset;

                var searchCmp = info.Target.GetSceneComponent<SearchTarget>();
                // Squared comparison: with radius 5, an offset of length 6 gives 36 > 25, so the
                // target is released.
                if (distance.sqrMagnitude > Mathf.Pow(searchCmp.Radius,2))
                {
                    aimCmp.CurrentTarget = null;
                    if (info.Memory.OnFinished != null)
                        info.Memory.OnFinished(info);
                    return;
                }

                var raycaster = info.Target.GetController().GetComponent<Collider2D>();
                // Single-element buffers are enough because the code only checks whether any hit
                // exists.
                var hits = new RaycastHit2D[1];
                var overlaps= new Collider2D[1];
                var filter = new ContactFilter2D();
                filter.useLayerMask = true;
                // Both layers are combined into one bitmask, so either counts as a blocker.
                filter.SetLayerMask(1 << GameLayers.ObjectLayer |1 << GameLayers.BulletObjectLayer);
                //碰撞到，重新计算下一个方向
                if(raycaster.OverlapCollider(filter,overlaps)>0)
                {
                    aimCmp.CurrentTarget = null;
                    if (info.Memory.OnFinished != null)
                    {
                        info.Memory.OnFinished(info);
                        return;
                    }
                }
                else if(raycaster.Cast(-distance,filter,hits,0.5f)>0)
                {
                    aimCmp.CurrentTarget = null;
                    if (info.Memory.OnFinished != null)
                    {
                        info.Memory.OnFinished(info);
                        return;
                    }
                }
                //没有碰撞到
                else
                {
                    info.Target.GetSceneComponent<InputCmp>().Move(-distance);
                    return;
                }
            }
            else
            {
                // Without a target there is nothing to move away from, so the action clears the
                // slot and finishes.
                aimCmp.CurrentTarget = null;
                if (info.Memory.OnFinished != null)
                    info.Memory.OnFinished(info);
            }
        }

        public override void SetActive(AiAgent info, bool interrupt)
        {
            base.SetActive(info, interrupt);
            // A non-interrupt deactivation returns the unit to standing.
            if (!interrupt) info.Target.GetSceneComponent<InputCmp>().Stand();
        }
    }
}

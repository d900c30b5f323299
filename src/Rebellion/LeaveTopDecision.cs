/*
 * Reports true when a raycast upward from the unit's position, as long as its body height, hits a
 * non-trigger collider on the "Object" layer.
 */
using Geometry;
using UnityEngine;

namespace Rebellion
{
    public class LeaveTopDecision : BehaviourNode
    {
        /// <summary>
        /// Configured in OnEnter, so CanRun depends on OnEnter having run first.
        /// </summary>
        private ContactFilter2D filter;
        /// <summary>
        /// One slot suffices since only the hit count is checked.
        /// </summary>
        private RaycastHit2D[] hits = new RaycastHit2D[1];

        public override bool CanRun(AiAgent info, float deltaTime)
        {
            var unit = info.Target.GetController();
            var height = unit.GetComponent<ModelCmp>().BodyBounds.size.y;
            if (Physics2D.Raycast(unit.transform.position, Vector2.up, filter, hits, height) > 0)
            {
                return true;
            }
            return false;
        }

        public override void OnEnter(AiAgent info)
        {
            filter.useLayerMask = true;
            filter.useTriggers = false;
            filter.SetLayerMask(LayerMask.GetMask("Object"));
        }
    }
}

/*
 * Moves an AI unit back toward the unit stored as its owner and reports the outcome through the
 * agent memory's OnFinished or OnFailed callbacks. On each Execute it first checks the owner. If
 * the owner is farther than range, it plans a grid path with a reused path finder and hands the
 * waypoints to MovementCmp, whose completion callback decides success or failure. When no free
 * cell lies near the owner, the unit walks a straight two-point path instead. When no path exists,
 * it is placed on the owner at once.
 */
using Geometry;
using LitJson;
using System;
using System.Collections.Generic;
using Algorithms;
using UnityEngine;

namespace Rebellion
{
    public class FollowOwnerAction : AiAction
    {
        /// <summary>
        /// Waypoint buffer reused across Execute calls; cleared before each new path and on exit.
        /// </summary>
        private List<Vector2> points = new List<Vector2>();
        /// <summary>
        /// One path finder per action instance, set up again with the current map cells and start
        /// cell before every search.
        /// </summary>
        private PathFinder aStar = PathFinder2.Create();
        private float range;

        public override void Execute(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            // With no owner, or with the owner's IsActive flag set, there is nothing to follow, so
            // the action reports finished immediately.
            if (owner == null || owner.IsActive)
            {
                if (info.Memory.OnFinished != null)
                    info.Memory.OnFinished(info);
                return;
            }

            var unit = info.Target.GetController();
            var mover = unit.GetComponent<MovementCmp>();
            var targetUnit = owner.GetController();
            // 寻路
            if ((targetUnit.transform.position - unit.transform.position).magnitude > range)
            {
                var map = MapSystem.Instance2.Layout;
                var start = map.ToCell(unit.transform.position);
                PathFinder2.Setup(ref aStar, map.Cells, start);
                var end = targetUnit.transform.position;

                // The search goal is the nearest free space to the owner, not the owner's exact
                // position; a null result takes the straight-line branch below.
                Vector2? cell = map.FindNearestSpaceFromWorld(end, 1, 0);
                if (cell.HasValue)
                {
                    points.Clear();
                    end = cell.Value;
                    var endPoint = map.ToCell(end);
                    var path = aStar.FindPath(start, endPoint, true);
                    if (path != null)
                    {
                        for (int i = 0; i < path.Length; i++)
                        {
                            var point = path[i];
                            // Each path node's GCost and HCost are passed to ToWorld as the cell
                            // coordinates of the world-space waypoint.
                            var nodePosition = map.ToWorld(point.GCost, point.HCost);
                            points.Add(nodePosition);
                        }

                        mover.AutoMoveByPath(points.ToArray(), (bool arrived) =>
                       {
                           // Success needs both arrival and the owner still being within range of
                           // the chosen end point when movement completes; with range 2 and the
                           // owner 3 units from that point by then, OnFailed is reported.
                           if (arrived && ((Vector2)(end - targetUnit.transform.position)).magnitude <= range)
                           {
                               if (info.Memory.OnFinished != null)
                                   info.Memory.OnFinished(info);
                           }
                           else if (info.Memory.OnFailed != null)
                           {
                               info.Memory.OnFailed(info);
                           }
                       });
                    }
                    else
                    {
                        // No path found: the unit is placed directly on the owner's position and
                        // the action counts as finished.
                        unit.transform.position = targetUnit.transform.position;
                        if (info.Memory.OnFinished != null)
                            info.Memory.OnFinished(info);
                    }
                }
                else
                {
                    points.Clear();
                    points.Add(unit.transform.position);
                    points.Add(targetUnit.transform.position);
                    // This callback ignores whether the unit arrived and reports finished either
                    // way.
                    mover.AutoMoveByPath(points.ToArray(), (bool _) =>
                    {
                        if (info.Memory.OnFinished != null)
                            info.Memory.OnFinished(info);
                    });
                }
            }
            else
            {
                if (info.Memory.OnFinished != null)
                    info.Memory.OnFinished(info);
            }
        }

        public override void SetActive(AiAgent info, bool interrupt)
        {
            base.SetActive(info, interrupt);
            // Unless the deactivation is an interrupt, any path movement still running is stopped.
            if (!interrupt) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void OnExit(AiAgent info)
        {
            points.Clear();
            // Movement is stopped on exit only while the action is still marked active.
            if (IsActive) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void LoadParameters(JsonData data)
        {
            base.LoadParameters(data);
            JsonData jsonData;
            data.TryGetValue("range", out jsonData);
            // Distance in world units beyond which Execute starts path following, read from the
            // "range" key.
            range = jsonData.ToFloat();
        }
    }
}

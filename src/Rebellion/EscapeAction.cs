/*
 * Moves the AI unit away from its aim target. It looks for a free cell at a fixed reach beyond the
 * target, fanning out from the direction that points straight away. The shared path finder is set
 * up from the unit's own cell on each Execute, and the first reachable goal's path is handed to
 * AutoMoveByPath. If no path is found, the unit steps to one nearby free cell. OnFinish fires when
 * the move ends, or at once if the unit is fully blocked.
 */
using Geometry;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class EscapeAction : AiAction
    {
        // A list of escape points, in world positions
        private List<UnityEngine.Vector2> escapePath = new List<UnityEngine.Vector2>();
        // A reusable Pathfinding
        private Algorithms.PathFinder pathFinder = Algorithms.PathFinder2.Create();

        public override void Execute(AiAgent agent, float deltaTime)
        {
            Unit2 t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            // With no target this tick does nothing and fires no callback.
            if (t == null)
                return;

            CellGrid grid = MapSystem.Instance2.Layout;

            ModelCmp m = agent.Target.GetSceneComponent<ModelCmp>();
            MovementCmp mv = agent.Target.GetSceneComponent<MovementCmp>();
            ModelCmp m2 = t.GetSceneComponent<ModelCmp>();

            Algorithms.Point2D mp2d = grid.ToCell((Vector2)m.WorldPosition);
            // The finder is reset for the current grid and start cell, so every FindPath below
            // searches from the unit's own cell.
            Algorithms.PathFinder2.Setup(ref pathFinder,
                            grid.Cells, mp2d);

            float tspeed = agent.Target.FindComponent<FloatModifier>().Value;
            Vector3 dlm = m.WorldPosition - m2.WorldPosition;
            // This is the heading from the target to this unit, truncated to whole degrees. For
            // example, a unit due east of its target gives 0.
            int dlangl = (int)(Mathf.Atan2(dlm.y, dlm.x) * Mathf.Rad2Deg);

            // Ten headings are tried, offset by 0, 18, ..., 162 degrees. Each candidate lies
            // tspeed away from the target's position, and the offset is first tried on the + side.
            for (int i = 0; i < 180; i += 18)
            {
                dlm = global::Utils.GeometryUtils.DegreeToVector2(dlangl + i);
                Vector3 pos = m2.WorldPosition + dlm * tspeed;

                Vector2? nullablepos = grid.FindNearestSpaceFromWorld(pos, new int?(0), 0);

                // If no free space is near the + side candidate, the mirrored - side offset is
                // tried. At i = 0 this simply repeats the same heading.
                if (!nullablepos.HasValue)
                {
                    dlm = global::Utils.GeometryUtils.DegreeToVector2(dlangl - i);
                    pos = m2.WorldPosition + dlm * tspeed;
                    nullablepos = grid.FindNearestSpaceFromWorld(pos, new int?(0), 0);
                }

                if (nullablepos.HasValue)
                {
                    pos = nullablepos.Value;
                    Algorithms.Point2D p = grid.ToCell((Vector2)pos);

                    Algorithms.PathNodeData[] path =
                        pathFinder.FindPath(mp2d, p, true);

                    if (path != null)
                    {
                        escapePath.Clear();

                        // Each node is converted to a world point with grid.ToWorld using its
                        // GCost and HCost fields.
                        foreach (Algorithms.PathNodeData node in path)
                            escapePath.Add(grid.ToWorld(node.GCost, node.HCost));

                        // ToArray passes a copy of the path, so later clearing of escapePath
                        // leaves the move unaffected. Returning here means the first successful
                        // heading wins.
                        mv.AutoMoveByPath(escapePath.ToArray(), (__) =>
                        {
                            if (agent.Memory.OnFinish != null)
                                agent.Memory.OnFinish(agent);
                        });

                        return;
                    }
                }
            }

            //Couldn't find a path, try to move away one step and leave it at that
            Algorithms.Point2D? neigh = grid.FindNearestSpace(mp2d, new int?(1), 1);
            if (neigh.HasValue)
            {
                escapePath.Clear();
                // The fallback path runs from the centre of the unit's current cell to the nearest
                // free cell found around it.
                escapePath.Add(grid.ToWorld(mp2d));
                escapePath.Add(grid.ToWorld(neigh.Value));

                mv.AutoMoveByPath(escapePath.ToArray(), (__) =>
                {
                    if (agent.Memory.OnFinish != null)
                        agent.Memory.OnFinish(agent);
                });
            }
            else
            {
                //Absolutely trapped!
                if (agent.Memory.OnFinish != null)
                    agent.Memory.OnFinish(agent);
            }
        }

        public override void SetActive(AiAgent agent, bool active)
        {
            base.SetActive(agent, active);

            if (!active)
            {
                // Stopping the unit here cancels any AutoMoveByPath move that is still running.
                agent.Target.GetSceneComponent<MovementCmp>().StopMove();
            }
        }

        public override void OnExit(AiAgent agent)
        {
            escapePath.Clear();
        }
    }
}

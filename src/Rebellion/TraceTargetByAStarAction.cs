/*
 * Chases the current target by grid path-finding. It replans at most once per interval, and only
 * while the target's IsActive is false. Each plan turns the cell path into world points and hands
 * them to MovementCmp to follow. If no path is found, it uses a two-point line from the agent's
 * cell to the target's cell. Reset and SetActive set the timer to full, so the next tick replans
 * at once.
 */
using Geometry;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;

namespace Rebellion {
	public class TraceTargetByAStarAction : AiAction {
		private float m_interval;
		private float m_acc = 0f;

		private List<UnityEngine.Vector2> m_pathList = new List<UnityEngine.Vector2>();

		public override void Execute(AiAgent context, float dt) {
			var target = context.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
			if (target == null) {
				return;
			}

			if (!target.IsActive) {
				m_acc += dt;
				// For example, with an interval of 0.5 and ticks of 0.2, replanning happens on
				// every third tick, when the total reaches 0.6.
				if (m_acc >= m_interval) {
					m_acc = 0;
					StartPathFind(context);

					if (m_pathList.Count > 0) {
						var movement = context.Target.GetSceneComponent<MovementCmp>();
						movement.AutoMoveByPath(m_pathList.ToArray(), null);
					}
				}
			}
		}

		private void StartPathFind(AiAgent context) {
			m_pathList.Clear();
			var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>();
			var target = aimTarget.CurrentTarget.GetController();
			var start = context.Target.GetController();

			var disSq = (target.transform.position - start.transform.position).sqrMagnitude;
			var searchRadius = start.GetComponent<SearchTarget>();
			// The limit is the search radius plus 2 units, squared. For example, radius 5 allows
			// squared distances up to 49. A farther target is dropped, and the path list stays
			// empty.
			if (disSq > UnityEngine.Mathf.Pow(searchRadius.Radius + 2, 2)) {
				aimTarget.CurrentTarget = null;
				return;
			}

			var projector = MapSystem.Instance2.Layout;
			var startPos = projector.ToCell((UnityEngine.Vector2)start.transform.position);
			var targetPos = projector.ToCell((UnityEngine.Vector2)target.transform.position);


			// The shared finder is reset on the grid cells before every query.
			Algorithms.PathFinder2.ResetAstar(ref m_astar, projector.Cells, startPos);

			var path = m_astar.GetPath(startPos, targetPos, true);

			if (path != null) {
				foreach (var value in path) {
					// Each node of the path is turned into a world point through ToWorld, called
					// with the node's GCost and HCost.
					m_pathList.Add(projector.ToWorld(value.GCost, value.HCost));
				}
			} else {
				m_pathList.Add(projector.ToWorld(startPos));	
				m_pathList.Add(projector.ToWorld(targetPos));	
			}
		}

		/// <summary>
		/// One finder per action instance, created once and reused by every StartPathFind call.
		/// </summary>
		private Algorithms.PathFinder m_astar = Algorithms.PathFinder2.NewAstar();


		public override void Reset(AiAgent context) {
			// A full timer makes the next Execute replan without waiting a whole interval.
			m_acc = m_interval;
			m_pathList.Clear();
			if (IsActive) {
				context.Target.GetSceneComponent<MovementCmp>().StopMove();
			}
		}

		public override void SetActive(AiAgent context, bool isActive) {
			base.SetActive(context, isActive);
			if (!isActive) {
				var input = context.Target.GetSceneComponent<MovementCmp>();
				input.StopMove();
			}
			m_acc = m_interval;
		}

		public override void LoadParameters(JsonData jsonData) {
			base.LoadParameters(jsonData);
			JsonData child;
			jsonData.TryGetValue("interval", out child);
			m_interval = child.ToFloat();
		}
	}
}

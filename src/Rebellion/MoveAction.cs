/*
 * Moves the agent a set number of times by a random distance in a random direction. Each step
 * clamps its goal to free space inside the room it starts in, then moves for a time taken from the
 * agent's speed. Each finished move starts the next one until the count runs out, and then it
 * reports success. A step fails at once if the agent cannot move, stands outside any room, or has
 * no free space near the goal.
 */
using Geometry;
using UnityEngine;
using LitJson;

namespace Rebellion {
	public class MoveAction : AiAction {
		/// <summary>
		/// Number of moves in one run; "count" in the parameters replaces it.
		/// </summary>
		private int m_moveCount = 1;
		/// <summary>
		/// Two values: the smallest and the largest distance of a move, filled by LoadParameters.
		/// </summary>
		private float[] m_moveRange;

		public override void Execute(AiAgent context, float dt) {
			OnStartNode(context, m_moveCount);
		}

		private void OnStartNode(AiAgent context, int count) {
			var movement = context.Target.GetSceneComponent<MovementCmp>();
			if (movement.CanMove()) {
				// Both values come from LoadParameters, and a key that is absent leaves its value
				// at 0.
				var range = Random.Range(m_moveRange[0], m_moveRange[1]);
				var dir = Utils.GeometryUtils.RadianToVector2(Random.Range(0.0f, Mathf.PI * 2));
				var pos = (Vector2)context.Target.GetController().transform.position;
				var targetPos = pos + dir * range;


				// 是否超出边界处理
				var projector = MapSystem.Instance2.Layout;
				var part = MapSystem.Instance2.Maps.FindRoomAt(pos);
				// -1 means the start point is in no room, so there are no bounds to clamp against.
				if (part == -1) {
					context.Memory.OnDoFailed(context);
					return;
				}

				var area = MapSystem.Instance2.Maps.GetRoom(part);
				// The random goal may lie outside the room or in a blocked cell. The nearest free
				// point inside the room bounds becomes the real goal.
				var hit = projector.FindNearestSpaceFromWorld(targetPos, area.WorldBounds, null, 0);
				if (!hit.HasValue) {
					context.Memory.OnDoFailed(context);
					return;
				}

				targetPos = hit.Value;
				dir = targetPos - pos;
				range = dir.magnitude;

				var monster = context.Target.FindComponent<Speed2>();
				// The time is the distance divided by half the Speed2 value. For example, 3 units
				// at speed 4 take 3 / 2 = 1.5.
				float clipLength = (range / (monster.Value / 2f));

				movement.MoveByTime(dir, clipLength).OnComplete((success) => {
					// The callback can arrive after the action has gone inactive, and then it must
					// not chain another move or report a result.
					if (!IsActive) {
						return;
					}

					count --;
					if (count > 0) {
						OnStartNode(context, count);
					} else {
						if (context.Memory.OnDoSuccess != null) {
							context.Memory.OnDoSuccess(context);
						}
					}
				});
			} else {
				context.Memory.OnDoFailed(context);
			}
		}

		public override void OnEnter(AiAgent context) {
			base.OnEnter(context);
			IsFinished = false;
		}

		public override void SetActive(AiAgent context, bool isActive) {
			base.SetActive(context, isActive);
			if (!isActive) {
				var monster = context.Target.GetSceneComponent<MovementCmp>();
				monster.StopMove();
			}
		}

		public override void Reset(AiAgent context) {
		}

		public override void LoadParameters(JsonData jsonData) {
			base.LoadParameters(jsonData);
			// "range" may be one number, used as both bounds, or a two-value array. Without it,
			// the separate "minrange" and "maxrange" keys are read.
			m_moveRange = new float[2];
			JsonData childData;
			if (jsonData.TryGetValue("range", out childData)) {
				if (childData.IsArray) {
					m_moveRange[0] = childData[0].ToFloat();
					m_moveRange[1] = childData[1].ToFloat();
				} else {
					m_moveRange[0] = m_moveRange[1] = childData.ToFloat();
				}
			} else {
				if (jsonData.TryGetValue("minrange", out childData)) {
					m_moveRange[0] = childData.ToFloat();
				}
				if (jsonData.TryGetValue("maxrange", out childData)) {
					m_moveRange[1] = childData.ToFloat();
				}
			}

			if (jsonData.TryGetValue("count", out childData)) {
				m_moveCount = (int)childData;
			}
		}
	}
}

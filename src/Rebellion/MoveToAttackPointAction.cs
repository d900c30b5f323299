/*
 * Steers the agent to a free cell beside its current target so that it can attack. It leaves the
 * target if the target moves beyond the search radius. It picks the side of the target's bounds
 * nearer to the agent and moves a random whole number of 0.68 steps inward from that side. If that
 * point is blocked, it looks for a free cell by walking cells toward the centre. After that it
 * tries the centre cell itself. Failing those, it closes in along the straight line to the bounds.
 * Success is reported once the agent is within stopRange of the chosen point, or close enough to
 * the bounds when no free point exists.
 */
using Geometry;
using UnityEngine;
using DG.Tweening;
using LitJson;

namespace Rebellion {
	public class MoveToAttackPointAction : AiAction {
		/// <summary>
		/// Arrival tolerance on each axis, so the agent must be inside a 0.6 by 0.6 box around the
		/// point.
		/// </summary>
		private float stopRange = 0.3f;

		public override void Execute(AiAgent context, float dt) {
			var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>();
			var hpEntity = aimTarget.CurrentTarget;
			if (hpEntity != null) {
				var monster = context.Target.GetController();
				var hpModel = hpEntity.GetSceneComponent<ModelCmp>();
				// line.Offset is the offset from the agent to the nearest point of the target's
				// bounds. Range checks and the last-resort move all use it.
				var line = GeometryUtil.ClosestPoint((Vector2)monster.transform.position, GeometryUtil.ToRect(hpModel.RootBounds));

				var searchTarget = context.Target.GetSceneComponent<SearchTarget>();
				// Comparing squared lengths avoids a square root. A target outside the search
				// radius is dropped, and nothing else happens this tick.
				if (line.Offset.sqrMagnitude > Mathf.Pow(searchTarget.Radius, 2)) {
					aimTarget.CurrentTarget = null;
					return;
				}

				float entityScale = context.Target.FindComponent<FloatStat2>().Value;
				var input = context.Target.GetSceneComponent<InputCmp>();

				var worldRect = GeometryUtil.ToRect(hpModel.RootBounds);

				// The two slots sit just outside the left and right edges of the bounds, each
				// pushed out by the agent's FloatStat2 value.
				var startPos = worldRect.center;
				startPos.x -= ((worldRect.width / 2) + entityScale);
				var endPos = worldRect.center;
				endPos.x += ((worldRect.width / 2) + entityScale);

				var startDir = startPos - (Vector2)monster.transform.position;
				var endDir = endPos - (Vector2)monster.transform.position;

				float startSqrt = startDir.sqrMagnitude;
				float endSqrt = endDir.sqrMagnitude;

				var projector = MapSystem.Instance2.Layout;
				// The nearer slot wins, and a tie goes to the right side.
				if (startSqrt < endSqrt) {
					// The random inward shift is 0 to floor(scale / 0.68) steps of 0.68. For
					// example, scale 1.5 gives part 2, so the shift is 0, 0.68 or 1.36.
					int part = (int)(entityScale / 0.68f);
					int startOffset = Random.Range(0, part + 1);
					startPos.x += startOffset * 0.68f;
					startDir = startPos - (Vector2)monster.transform.position;

					if (projector.GetState(startPos) == CellGrid.CellState.Space) {
						// Movement and arrival use startDir, measured to the shifted point
						// once it is known to be free.
						if (Mathf.Abs(startDir.x) < stopRange && Mathf.Abs(startDir.y) < stopRange) {
							if (context.Memory.OnDoSuccess != null) {
								context.Memory.OnDoSuccess(context);
							}
							return;
						} else {
							input.Move(startDir);
						}
					} else {
						var worldCenter = projector.ToCell(worldRect.center);
						bool find = false;
						var curPnt = projector.ToCell(startPos);
						// The post-increment compares first and then steps one cell right. The
						// first cell tested is therefore the one after the shifted point's cell,
						// and the walk stops at the centre column.
						while (curPnt.X ++ < worldCenter.X) {
							if (projector.GetState(curPnt) == CellGrid.CellState.Space) {
								var sp = projector.ToWorld(curPnt) - (Vector2)monster.transform.position;
								if (Mathf.Abs(sp.x) < stopRange && Mathf.Abs(sp.y) < stopRange) {
									if (context.Memory.OnDoSuccess != null) {
										context.Memory.OnDoSuccess(context);
									}
								} else {
									input.Move(sp);
								}
								
								find = true;
								break;
							}
						}

						// With no free cell on the way, the centre is tried. If the centre is
						// blocked too, being within the scale distance of the bounds counts as
						// arrival, and otherwise the agent moves straight toward the bounds.
						if (!find) {
							if (projector.GetState(worldCenter) == CellGrid.CellState.Space) {
								var sp = worldRect.center - (Vector2)monster.transform.position;
								if (Mathf.Abs(sp.x) < stopRange && Mathf.Abs(sp.y) < stopRange) {
									if (context.Memory.OnDoSuccess != null) {
										context.Memory.OnDoSuccess(context);
									}
								} else {
									input.Move(sp);
								}
							} else if (line.Offset.sqrMagnitude < entityScale * entityScale) {
								if (context.Memory.OnDoSuccess != null) {
									context.Memory.OnDoSuccess(context);
								}
							} else {
								input.Move((Vector2)line.Offset);
							}
						}
					}
				} else {
					// Mirror of the left-side case: the shift goes left from the right slot.
					int part = (int)(entityScale / 0.68f);
					int startOffset = Random.Range(0, part + 1);
					endPos.x -= startOffset * 0.68f;
					endDir = endPos - (Vector2)monster.transform.position;

					if (projector.GetState(endPos) == CellGrid.CellState.Space) {
						if (Mathf.Abs(endDir.x) < stopRange && Mathf.Abs(endDir.y) < stopRange) {
							if (context.Memory.OnDoSuccess != null) {
								context.Memory.OnDoSuccess(context);
							}
							return;
						} else {
							input.Move(endDir);
						}
					} else {
						var currentCenterPnt = projector.ToCell(worldRect.center);
						bool find = false;
						var endP = projector.ToCell(endPos);
						// The post-decrement walks one cell left on each pass, down to the centre
						// column.
						while (endP.X -- > currentCenterPnt.X) {
							if (projector.GetState(endP) == CellGrid.CellState.Space) {
								var sp = projector.ToWorld(endP) - (Vector2)monster.transform.position;
								if (Mathf.Abs(sp.x) < stopRange && Mathf.Abs(sp.y) < stopRange) {
									if (context.Memory.OnDoSuccess != null) {
										context.Memory.OnDoSuccess(context);
									}
								} else {
									input.Move(sp);
								}

								find = true;
								break;
							}
						}

						if (!find) {
							if (projector.GetState(currentCenterPnt) == CellGrid.CellState.Space) {
								var sp = worldRect.center - (Vector2)monster.transform.position;
								if (Mathf.Abs(sp.x) < stopRange && Mathf.Abs(sp.y) < stopRange) {
									if (context.Memory.OnDoSuccess != null) {
										context.Memory.OnDoSuccess(context);
									}
								} else {
									input.Move(sp);
								}
							} else if (line.Offset.sqrMagnitude < entityScale * entityScale) {
								if (context.Memory.OnDoSuccess != null) {
									context.Memory.OnDoSuccess(context);
								}
							} else {
								input.Move((Vector2)line.Offset);
							}
						}
					}
				}
			} else {
				aimTarget.CurrentTarget = null;
			}
		}

		/// <summary>
		/// On deactivation it calls ToggleFlip with true and stops movement. On activation, with a
		/// target present, it calls ToggleFlip with false and moves the spine model toward the
		/// target's position.
		/// </summary>
		public override void SetActive(AiAgent context, bool isActive) {
			base.SetActive(context, isActive);
			if (!isActive) {
				// 退出时设置朝向
				var move = context.Target.GetSceneComponent<ModelCmp>();
				move.ToggleFlip(context.Tag, true);

				context.Target.GetSceneComponent<MovementCmp>().StopMove();
			} else {
				var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
				if (aimTarget != null) {
					// 退出时设置朝向
					var move = context.Target.GetSceneComponent<ModelSpineCmp>();
					move.ToggleFlip(context.Tag, false);
					move.Move(aimTarget.GetController().transform.position - move.transform.position);
				}
			}
		}
	}
}

/*
 * Turns on the target search of AimTargetCmp while the action is active, and reports finish when a
 * target is found. OnEnter turns search off and copies the interval. It also stores the agent,
 * which OnFindTarget uses later because the event carries no agent. OnTargetFound takes a
 * combatant or boss organ as the current target and then finishes.
 */
using Geometry;
using DG.Tweening;
using LitJson;

namespace Rebellion {
	public class SearchTargetAction : AiAction {
		private int m_type = 0;
		private float m_interval = 1.0f;
		private float m_acc = 0f;
		/// <summary>
		/// Set in OnEnter, so OnFindTarget relies on OnEnter having run before the event fires.
		/// </summary>
		private AiAgent m_context;

		private void OnFindTarget(Unit2 target) {
			// A null target from the event is ignored, and the action keeps waiting.
			if (target != null) {
				if (m_context.Memory.OnDoFinish != null) {
					m_context.Memory.OnDoFinish(m_context);
				}
			}
		}

		public override void Execute(AiAgent context, float dt) {

		}

		public override void SetActive(AiAgent context, bool isActive) {
			base.SetActive(context, isActive);
			context.Target.GetSceneComponent<AimTargetCmp>().SearchEnabled = isActive;
			// Only the active action listens, with a single handler.
			context.Target.GetSceneComponent<AimTargetCmp>().FindTargetEvent -= OnFindTarget;
			if (isActive) {
				context.Target.GetSceneComponent<AimTargetCmp>().FindTargetEvent += OnFindTarget;
			}
		}

		/// <summary>
		/// Search is off on enter; SetActive sets it to isActive.
		/// </summary>
		public override void OnEnter(AiAgent context) {
			IsFinished = false;

			var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>();
			aimTarget.SearchEnabled = false;
			aimTarget.SearchInterval = m_interval;
			m_context = context;
		}

		public void OnTargetFound(AiAgent context, Unit2 target, DamageInfo eventData) {
			if (!IsActive) {
				return;
			}

			// Any other kind of unit is ignored, and the current target is left unchanged.
			if (target.IsCombatant() || target.Kind == UnitKind2.BossOrgan) {
				context.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget = target;
				if (context.Memory.OnDoFinish != null) {
					context.Memory.OnDoFinish(context);
				}
			}
		}

		public override void LoadParameters(JsonData jsonData) {
			base.LoadParameters(jsonData);

			JsonData child;
			jsonData.TryGetValue("type", out child);
			// A key that is absent leaves child null, and the field keeps its default.
			if (child != null) {
				m_type = (int)child;
			}

			jsonData.TryGetValue("interval", out child);
			if (child != null) {
				m_interval = child.ToFloat();
			}
		}
	}
}

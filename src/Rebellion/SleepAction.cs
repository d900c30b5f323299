using DG.Tweening;

namespace Rebellion {
	public class SleepAction : EAI.BehaviourAction {
		/// <summary>
		/// Sends the Sleep event on every Execute call.
		/// </summary>
		public override void Execute(EAI.AgentContext context, float dt) {
			context.Target.GetSceneComponent<StateMachineCmp>().HandleEvent(StateEvent2.Sleep, null);
		}
	}
}

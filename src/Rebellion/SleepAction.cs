/*
 * On every tick, sends the Sleep event to the state machine with null data.
 */
using Geometry;
using DG.Tweening;

namespace Rebellion {
	public class SleepAction : AiAction {
		public override void Execute(AiAgent context, float dt) {
			context.Target.GetSceneComponent<StateMachineCmp>().HandleEvent(StateEvent2.Sleep, null);
		}
	}
}

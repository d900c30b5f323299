using UnityEngine;
using DG.Tweening;

namespace Rebellion {
	public class ScareAction : EAI.BehaviourAction {
		public override void Execute(EAI.AgentContext context, float dt) {
		}
	}
}

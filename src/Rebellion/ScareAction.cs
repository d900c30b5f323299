/*
 * An action whose Execute does nothing on any tick.
 */
using Geometry;
using UnityEngine;
using DG.Tweening;

namespace Rebellion {
	public class ScareAction : AiAction {
		public override void Execute(AiAgent context, float dt) {
		}
	}
}

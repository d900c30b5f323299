/*
 * Runs a trace move at reduced speed while there is no target; for example, speed 10 with scale
 * 0.2 gives 2. Once a target is set, it restores the requested speed and keeps the direction.
 */
using UnityEngine;

namespace Rebellion
{
	public class SmartTraceMove : TraceMove
	{
		public float NoTargetSpeedScale = 0.2f;

		protected float requestedSpeed;

		public override Unit2 Target {
			set { 
				base.Target = value;
				
				if (TargetEntity != null) {
					Body.velocity = requestedSpeed * Body.velocity.normalized;
				} else {
					Body.velocity = requestedSpeed * NoTargetSpeedScale * Body.velocity.normalized;
				}
			}
		}
		
		public override void Move (Vector3 direct, float speed)
		{
			requestedSpeed = speed;
			
			if (TargetEntity == null) {
				base.Move (direct, speed * NoTargetSpeedScale);
			} else {
				base.Move (direct, speed);
			}
		}
	}
}

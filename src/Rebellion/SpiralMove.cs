/*
 * Pushes along the object's up axis every physics step after one spin torque at start, so the path
 * curls; OnExit stops the spin.
 */
using UnityEngine;

namespace Rebellion
{
	public sealed class SpiralMove : LinearMove
	{
		float _force = 150;
		float _power = 1;
		
		float _torque = 1000;
		
		void FixedUpdate ()
		{
			if (!_running) {
				return;
			}
			
			body.AddForce (transform.up * _force);
		}
		
		public override void Move (Vector3 dir, float speed)
		{
			base.Move (dir, speed);
			
			body.AddTorque (_torque);
		}
		
		public override void OnExit ()
		{
			body.angularVelocity = 0;
			base.OnExit ();
		}
	}
}

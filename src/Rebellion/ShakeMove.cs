/*
 * Oscillates an object in place around the point where Move was called, along or across its
 * direction, instead of travelling. StartShake fixes the centre and the offset vector. Update then
 * places the object at centre plus offset × sin(2π·t/Cycle), so with Cycle 0.5 the full offset is
 * reached at 0.125 seconds. Damping shrinks the offset each frame, and Reflect restarts the shake
 * from the reflected offset. The Calc methods report no range and take lifetime from the bullet
 * data.
 */
using UnityEngine;

namespace Rebellion
{
	public class ShakeMove : BaseMove
	{
		public ShakeType Type = ShakeType.Longitudinal;
		public bool RotateByVelocity = true;
		
		public float Offset = 0.2f;
		public float Cycle = 0.5f;
		public float Damping = 0f;
		public bool Anti;
		
		[HideInInspector]
		public float AmplitudeMul = 1;
		
		static Quaternion rot90 = Quaternion.Euler (0, 0, 90);
		
		Vector2 _startPos;
		Vector2 _velocity;
		Vector2 _direct;
		float _speed;
		float _acc;
		
		public override void Move (Vector3 direct, float speed)
		{
			base.Move (direct, speed);
			StartShake (direct, speed);
			_acc = 0;
		}
		
		void Update ()
		{
			if (!_running) {
				return;
			}
			
			float theta = _acc / Cycle * Mathf.PI * 2;
			transform.position = _startPos + _velocity * (Anti ? -Mathf.Sin (theta) : Mathf.Sin (theta)) * AmplitudeMul;
			
			if (RotateByVelocity) {
				float ang1 = Mathf.Atan2 (_velocity.y, _velocity.x) * Mathf.Rad2Deg;
				// The tilt swings ±45 degrees with the cosine, so it is largest at the centre of
				// the swing and zero at the extremes.
				float ang2 = Mathf.Cos (theta) * (Anti ? -45 : 45);
				
				transform.rotation = Quaternion.Euler (0, 0, ang1 + ang2);
			}

			_velocity -= _velocity * Damping * Time.deltaTime;
			_acc += Time.deltaTime;
		}

		protected void StartShake (Vector3 direct, float speed)
		{
			_startPos = transform.position;
			_direct = direct;
			_speed = speed;

			// Longitudinal shakes turn the offset 90 degrees so it swings across the heading;
			// other types swing along it.
			if (Type == ShakeType.Longitudinal) {
				_velocity = rot90 * (Vector3)_direct * Offset;
			} else {
				_velocity = _direct * Offset;
			}

			if (SetRotationAtStartMove) {
				transform.rotation = Quaternion.Euler (0, 0, Mathf.Atan2 (_direct.y, _direct.x) * Mathf.Rad2Deg);
			}
		}
	
		public override bool Reflect (Vector3 surface)
		{
			float ang = Vector3.Angle (_velocity, surface);
			if (ang > 90) {
				Vector3 velocity = Vector3.Reflect (_velocity, surface);
				StartShake (velocity.normalized, velocity.magnitude);
				_bulletCmp.AdjustShadowPosition (_bulletCmp.ShadowHeight);
				
				return true;
			} else {
				return false;
			}
		}
		
		public override Vector3 GetVelocity ()
		{
			return _direct * _speed;
		}
		
		public override float CalcLifeTime (float startSpeed, float range)
		{
			return _bulletCmp.Data.Life;
		}
		
		public override float CalcMoveRange (float startSpeed, float duration)
		{
			return 0;
		}
		
		public override float CalcEndSpeed (float startSpeed, float duration)
		{
			return startSpeed;
		}

		public override float CalcStartSpeed (float startSpeed, float duration)
		{
			return startSpeed;
		}

		public override Vector3 GetDirect ()
		{
			return _direct;
		}
		
		public override float GetSpeed ()
		{
			return _speed;
		}
	}
}

/*
 * Keeps an object still: Move records the direction and speed and may rotate toward the direction,
 * but it sets the rigidbody's velocity to zero. GetVelocity and GetDirect still report the
 * recorded values. Lifetime comes from the bullet data, and range is zero.
 */
using UnityEngine;

namespace Rebellion
{
	public class StaticMove : BaseMove
	{
		Rigidbody2D _rigidbody2D;
		
		Vector2 _dirct;
		float _speed;

		protected override void Awake ()
		{
			base.Awake ();
			
			_rigidbody2D = GetComponent<Rigidbody2D>();
		}

		public override void Move (Vector3 direct, float speed)
		{
			_dirct = direct;
			_speed = speed;
			
			// The rigidbody is optional; without one, only rotation and the recorded values
			// change.
			if (_rigidbody2D) {
				_rigidbody2D.velocity = _dirct * 0;
			}
			
			if(SetRotationAtStartMove){
				transform.rotation = Quaternion.Euler(0,0, Mathf.Atan2(direct.y,direct.x)*Mathf.Rad2Deg);
			}
		}
		
		public override Vector3 GetVelocity ()
		{
			return _dirct * _speed;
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
			return _dirct;
		}
		
		public override float GetSpeed ()
		{
			return _speed;
		}
	}
}

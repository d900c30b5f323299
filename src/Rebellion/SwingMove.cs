/*
 * Moves along the straight line of LinearMove while swinging back and forth on a sine wave around
 * it. Move and Reflect both reset the line's origin and the swing offset. FixedUpdate recomputes
 * the position from these and the elapsed time.
 */
using UnityEngine;
namespace Rebellion
{
	public class SwingMove : LinearMove
	{
		public ShakeType Type;

		public bool RotateByVelocity = true;

		public float Offset = 0.2f;

		public float Cycle = 0.5f;

		public bool Anti;

		public bool Abs;

		[HideInInspector]
		public float AmplitudeMul = 1f;

		private float elapsed;

		private static Quaternion perpendicularRotation = Quaternion.Euler(0f, 0f, 90f);

		private Vector2 origin;

		private Vector2 swingOffset;

		private void FixedUpdate()
		{
			if (!_running)
			{
				return;
			}
			// The position is rebuilt from the origin each step rather than added to, so rounding
			// errors do not build up.
			Vector2 linePosition = origin + moveDirection * currentSpeed * elapsed;
			// With Cycle 0.5, the swing completes a full sine wave every half second.
			float phase = elapsed / Cycle * 6.28318548f;
			float swing = Anti ? (0f - Mathf.Sin(phase)) : Mathf.Sin(phase);
			if (Abs)
			{
				swing = Mathf.Abs(swing);
			}
			base.transform.position = linePosition + swingOffset * swing * AmplitudeMul;
			if (RotateByVelocity)
			{
				float angle = Mathf.Atan2(moveDirection.y, moveDirection.x) * Mathf.Rad2Deg;
				// Tilt peaks at ±45 degrees as the object crosses the line, where the sine is
				// zero.
				float tilt = Mathf.Cos(phase) * (Anti ? (-45) : 45);
				base.transform.rotation = Quaternion.Euler(0f, 0f, angle + tilt);
			}
			elapsed += Time.deltaTime;
		}

		public override void Move(Vector3 direction, float speed)
		{
			base.Move(direction, speed);
			SetupSwing(direction, speed);
			elapsed = 0f;
		}

		protected void SetupSwing(Vector3 direction, float speed)
		{
			origin = base.transform.position;
			if (Type == ShakeType.Rotation)
			{
				// The Rotation type swings across the path, 90 degrees from the direction;
				// otherwise the swing runs along the path.
				swingOffset = perpendicularRotation * direction * Offset;
			}
			else
			{
				swingOffset = direction * Offset;
			}
			if (SetRotationAtStartMove)
			{
				base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			}
		}

		public override bool Reflect(Vector3 normal)
		{
			if (Vector3.Angle(moveDirection, normal) > 90f)
			{
				Vector3 move = Vector3.Reflect(moveDirection, normal);
				BeginMove(move, currentSpeed);
				SetupSwing(move, currentSpeed);
				elapsed = 0f;
				_bulletCmp.AdjustShadowPosition(_bulletCmp.ShadowHeight);
				return true;
			}
			return false;
		}
	}
}

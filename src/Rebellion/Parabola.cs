/*
 * Moves the object along a straight path and adds a sideways arc under constant acceleration. The
 * path runs for a given duration, then a completion callback runs once. Move sets the velocities
 * and the time, and Update integrates them each frame until the time runs out.
 */
using System;
using UnityEngine;
namespace Rebellion
{
	public class Parabola : MonoBehaviour
	{
		private const float Gravity = 9.8f;

		private bool isMoving;

		private Vector2 forwardVelocity;

		private Vector2 lateralVelocity;

		private Vector2 acceleration;

		private float remainingTime;

		private Action onFinished;

		private void Update()
		{
			if (isMoving)
			{
				remainingTime -= Time.deltaTime;
				Vector2 vector = forwardVelocity * Time.deltaTime + (lateralVelocity * Time.deltaTime + acceleration * 0.5f * Time.deltaTime * Time.deltaTime);
				lateralVelocity += acceleration * Time.deltaTime;
				base.transform.position += (Vector3)vector;
				if (remainingTime <= 0f)
				{
					isMoving = false;
					if (onFinished != null)
					{
						// Cleared before the call, so the callback runs once.
						Action callback = onFinished;
						onFinished = null;
						callback();
					}
				}
			}
		}

		public void Move(Vector2 direction, float distance, float duration, Action onComplete)
		{
			isMoving = true;
			Vector2 normalized = direction.normalized;
			// Perpendicular to the path, and flipped for leftward moves, so the arc bulges to the
			// same side as for a rightward move.
			Vector2 vector = new Vector2(0f - normalized.y, normalized.x);
			if (direction.x < 0f)
			{
				vector *= -1f;
			}
			forwardVelocity = normalized * distance / duration;
			// A start speed of 4.9 × duration against a pull of 9.8 brings the sideways offset
			// back to zero at duration. With duration 1 it peaks at 1.225 units at half time.
			lateralVelocity = vector * (4.9f * duration);
			acceleration = vector * -9.8f;
			remainingTime = duration;
			onFinished = onComplete;
		}

		public void Move(Vector2 offset, float duration, Action onComplete)
		{
			Move(offset, offset.magnitude, duration, onComplete);
		}
	}
}

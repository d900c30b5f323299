/*
 * Steers a homing bullet's Rigidbody2D toward a target. Move sets the starting velocity and
 * target, then a coroutine runs every TraceInterval seconds. Each pass finds the nearest target
 * when none is set, measures the signed angle to it, and turns the velocity by at most Omega
 * degrees per second. The turn happens at once, through a rotation tween, or through a per-frame
 * turn coroutine. Left and right motor loads rise with the turn angle and raise events when they
 * change.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
namespace Rebellion
{
	/// <summary>
	/// Serializable subclass, so a float event can be shown and wired in the inspector.
	/// </summary>
	[Serializable]
	public class OneArgUnityEvent : UnityEvent<float>
	{
	}

	[RequireComponent(typeof(Rigidbody2D)), RequireComponent(typeof(SearchTarget))]
	public class TraceMove : BaseMove
	{
		public bool RotateByVelocity = true;

		[Range(0f, 5f)]
		public float TraceInterval = 0.2f;

		[Range(0f, 3600f)]
		public float Omega = 180f;

		[Range(0f, 3600f)]
		public float MotorMaxLoadAngle = 90f;

		private float leftMotorLoad = 1f;

		private float rightMotorLoad = 1f;

		protected TargetTeam Side = TargetTeam.Enemy;

		protected UnitKind2 Options;

		private float minTurnAngle = 0.17453292f;

		public bool ChangeVelImmeidate;

		protected Rigidbody2D Body;

		protected Unit2 TargetEntity;

		public OneArgUnityEvent LeftMotorLoadChange;

		public OneArgUnityEvent RightMotorLoadChange;

		protected SearchTarget Searcher;

		protected TargetFilter? SearchParams;

		private Coroutine traceCoroutine;

		private Coroutine turnCoroutine;

		private Tweener rotateTween;

		public float LeftMotorLoad
		{
			get
			{
				return leftMotorLoad;
			}
			private set
			{
				// The event fires only when the value actually changes.
				if (leftMotorLoad != value)
				{
					leftMotorLoad = value;
					if (LeftMotorLoadChange != null)
					{
						LeftMotorLoadChange.Invoke(leftMotorLoad);
					}
				}
			}
		}

		public float RightMotorLoad
		{
			get
			{
				return rightMotorLoad;
			}
			private set
			{
				if (rightMotorLoad != value)
				{
					rightMotorLoad = value;
					if (RightMotorLoadChange != null)
					{
						RightMotorLoadChange.Invoke(rightMotorLoad);
					}
				}
			}
		}

		public TargetTeam Faction
		{
			get
			{
				return Side;
			}
			set
			{
				Side = value;
				// Rebuilt so the next search uses the new team.
				SearchParams = new TargetFilter(Side, Options, TargetFlag.None, UnitKind2.None);
			}
		}

		public UnitKind2 Flags
		{
			get
			{
				return Options;
			}
			set
			{
				Options = value;
				SearchParams = new TargetFilter(Side, Options, TargetFlag.None, UnitKind2.None);
			}
		}

		public virtual Unit2 Target
		{
			get
			{
				return TargetEntity;
			}
			set
			{
				// Moves the Died subscription from the old target to the new one, so only the
				// current target's death clears it.
				if (TargetEntity != null)
				{
					DeathComponent oldDeath = TargetEntity.GetSceneComponent<DeathComponent>();
					if (oldDeath != null)
					{
						oldDeath.Died -= OnTargetDied;
					}
				}
				TargetEntity = value;
				if (TargetEntity != null)
				{
					DeathComponent newDeath = TargetEntity.GetSceneComponent<DeathComponent>();
					if (newDeath != null)
					{
						newDeath.Died += OnTargetDied;
					}
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			Body = GetComponent<Rigidbody2D>();
			Searcher = GetComponent<SearchTarget>();
			SearchParams = new TargetFilter(Side, Options, TargetFlag.None, UnitKind2.None);
		}

		public virtual void Move(Vector3 direction, float speed, Unit2 target)
		{
			base.Move(direction, speed);
			Target = target;
			SetVelocity(direction, speed);
			StartTrace();
		}

		public override void Move(Vector3 direction, float speed)
		{
			Move(direction, speed, null);
		}

		protected void SetVelocity(Vector3 direction, float speed)
		{
			Body.velocity = direction * speed;
			if (SetRotationAtStartMove)
			{
				base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			}
		}

		protected void StartTrace()
		{
			// Stopping first keeps only one trace coroutine running.
			StopTrace();
			traceCoroutine = StartCoroutine(TraceRoutine());
		}

		protected void StopTrace()
		{
			if (traceCoroutine != null)
			{
				StopCoroutine(traceCoroutine);
			}
			if (turnCoroutine != null)
			{
				StopCoroutine(turnCoroutine);
			}
			if (rotateTween != null)
			{
				rotateTween.Kill();
			}
			// The fields are reset directly, so no load change events fire here.
			leftMotorLoad = 1f;
			rightMotorLoad = 1f;
		}

		public override void OnExit()
		{
			StopTrace();
			base.OnExit();
		}

		private void OnDisable()
		{
			StopTrace();
			// Assigning null also drops the Died subscription.
			Target = null;
		}

		protected IEnumerator TraceRoutine()
		{
			while (true)
			{
				if (TargetEntity == null && Searcher != null)
				{
					// A search happens only while no target is held.
					Target = Searcher.SearchNereastTarget(SearchParams.Value, null);
				}
				if (TargetEntity != null)
				{
					ModelCmp comp = TargetEntity.GetSceneComponent<ModelCmp>();
					// Signed angle from the current velocity to the center of the target's body
					// bounds. Its sign picks the turn side and which motor loads.
					float angle = global::Utils.GeometryUtils.SignedAngleBetween(Body.velocity, comp.BodyBounds.center - base.transform.position);
					if (ChangeVelImmeidate)
					{
						Vector2 velocity = Quaternion.Euler(0f, 0f, angle) * Body.velocity;
						Body.velocity = velocity;
					}
					else if (Mathf.Abs(angle) > minTurnAngle)
					{
						// At least one frame, so a TraceInterval of 0 still gives a positive
						// duration.
						float turnDuration = Mathf.Max(TraceInterval, Time.deltaTime);
						// Caps the turn per pass. Omega 180 with an interval of 0.2 allows 36, so
						// an angle of 50 turns 36 and an angle of -20 turns -20.
						float turnAngle = ((angle > 0f) ? Mathf.Min(Omega * turnDuration, angle) : Mathf.Max(0f - Omega * turnDuration, angle));
						if (RotateByVelocity)
						{
							Vector2 targetVelocity = Quaternion.Euler(0f, 0f, turnAngle) * Body.velocity;
							if (rotateTween != null)
							{
								rotateTween.Kill();
							}
							// The tween turns the transform to the new heading, and onUpdate turns
							// the velocity in step. onComplete then sets the exact target velocity
							// to clear the drift from summed frame steps.
							rotateTween = base.transform.DORotate(new Vector3(0f, 0f, Mathf.Atan2(targetVelocity.y, targetVelocity.x) * Mathf.Rad2Deg), turnDuration).SetEase(Ease.Linear);
							float angularStep = turnAngle / turnDuration;
							rotateTween.onUpdate = delegate
							{
								Body.velocity = Quaternion.Euler(0f, 0f, angularStep * Time.deltaTime) * Body.velocity;
							};
							rotateTween.onComplete = delegate
							{
								Body.velocity = targetVelocity;
							};
						}
						else
						{
							if (turnCoroutine != null)
							{
								StopCoroutine(turnCoroutine);
							}
							// Makes the same velocity turn without rotating the transform.
							turnCoroutine = StartCoroutine(TurnRoutine(turnDuration, turnAngle));
						}
						if (angle > 0f)
						{
							LeftMotorLoad = 1f;
							// The load grows with the angle and is capped at 3. An angle of 45
							// with MotorMaxLoadAngle 90 gives 1 + 0.5 × 2 = 2.
							RightMotorLoad = 1f + Mathf.Min(angle / MotorMaxLoadAngle, 1f) * 2f;
						}
						else
						{
							LeftMotorLoad = 1f + Mathf.Min(-angle / MotorMaxLoadAngle, 1f) * 2f;
							RightMotorLoad = 1f;
						}
					}
					else
					{
						LeftMotorLoad = 1f;
						RightMotorLoad = 1f;
					}
				}
				else
				{
					LeftMotorLoad = 1f;
					RightMotorLoad = 1f;
				}
				// Checked after each pass, so the routine ends at the first pass after movement
				// stops.
				if (!_running)
				{
					break;
				}
				yield return new WaitForSeconds(TraceInterval);
			}
		}

		private IEnumerator TurnRoutine(float duration, float angle)
		{
			Vector2 targetVelocity = Quaternion.Euler(0f, 0f, angle) * Body.velocity;
			float angularSpeed = angle / duration;
			float elapseTime = 0f;
			while (true)
			{
				Body.velocity = Quaternion.Euler(0f, 0f, angularSpeed * Time.deltaTime) * Body.velocity;
				yield return 0;
				// Time is counted after the yield, so the first rotation happens in the starting
				// frame. The loop ends once the summed frame times reach duration.
				if ((elapseTime += Time.deltaTime) >= duration)
				{
					break;
				}
			}
			Body.velocity = targetVelocity;
		}

		private void OnTargetDied(Unit2 unit)
		{
			DeathComponent death = TargetEntity.GetSceneComponent<DeathComponent>();
			if (death != null)
			{
				death.Died -= OnTargetDied;
			}
			// Cleared directly, so the next trace pass searches for a new target.
			TargetEntity = null;
		}

		public override Vector3 GetVelocity()
		{
			return Body.velocity;
		}

		public override bool Reflect(Vector3 normal)
		{
			// Reflects only when the velocity points into the surface, more than 90 degrees from
			// its normal.
			if (Vector3.Angle(Body.velocity, normal) > 90f)
			{
				Vector2 vector = Vector3.Reflect(Body.velocity, normal);
				SetVelocity(vector.normalized, vector.magnitude);
				return true;
			}
			return false;
		}

		public override float CalcLifeTime(float speed, float range)
		{
			// Speed is constant, so speed 10 and range 50 give 5 seconds.
			return range / speed;
		}

		public override float CalcMoveRange(float speed, float lifeTime)
		{
			return speed * lifeTime;
		}

		public override float CalcEndSpeed(float speed, float lifeTime)
		{
			return speed;
		}

		public override float CalcStartSpeed(float speed, float lifeTime)
		{
			return speed;
		}

		public override Vector3 GetDirect()
		{
			return Body.velocity.normalized;
		}

		public override float GetSpeed()
		{
			return Body.velocity.magnitude;
		}
	}
}

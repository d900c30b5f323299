/*
 * Positions an orthographic, tilted camera every FixedUpdate in one of three ways: gliding to a
 * fixed look-at point and fulfilling a promise on arrival, chasing a Transform with a dead zone
 * and a return glide, or holding still. Shake and recoil offsets are added afterwards, once the
 * base position is already stored in followState.Position. Because of this they never build up,
 * since the next step starts again from the stored base. Each base path also resets rotation to
 * initialRotation, which clears the previous step's rotation shake. Projection rows are stretched
 * by 1/cos of the pitch, and the helpers shift points along viewSlope to allow for the tilt.
 */
using DG.Tweening;
using Promises;
using Rebellion.AssetBundles;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion {
	public class CameraController : MonoBehaviour {
		public enum FollowMode {
			Revise,
			Return,
			None
		}

		/// <summary>
		/// Shared by follow and look-at motion. Position is the camera's base position without
		/// effect offsets. Elapsed, StartPosition, Velocity and Acceleration describe the current
		/// glide.
		/// </summary>
		public class FollowState {
			public float Elapsed;
			public Vector3 Acceleration;
			public Vector3 Velocity;
			public Vector3 StartPosition;
			public Vector3 Position;
			public FollowMode Mode = FollowMode.None;
		}

		/// <summary>
		/// Displacement rises from zero to Impulse over RiseTime while slowing down, then falls
		/// linearly back to zero over RecoveryTime.
		/// </summary>
		public class RecoilEffect {
			public Vector3 Impulse;
			public float RiseTime;
			public float RecoveryTime;
			public Vector3 initialVelocity;
			public Vector3 acceleration;
			public Vector3 recoveryVelocity;
			public Vector3 Displacement;
			public float Elapsed;
		}

		public enum ShakeType : byte {
			[InspectorText("位移")]
			Displace,
			
			[InspectorText("旋转")]
			Rotation
		}

		/// <summary>
		/// For Displace, Amplitude is an XY vector whose direction is re-randomised each period.
		/// For Rotation, it is degrees about z. LastStep holds the last whole period reached.
		/// </summary>
		public class ShakeEffect {
			public readonly ShakeType Type;
			public Vector3 Amplitude;
			public float Damping;
			public float Period;
			public float Duration;
			public float Steps;
			public float Elapsed;
			public int LastStep;
			public Vector3 Displacement;

			public ShakeEffect(ShakeType type) {
				Type = type;
			}
		}




		/// <summary>
		/// While this has a value, FixedUpdate glides toward it and ignores followTarget.
		/// </summary>
		private Vector3? lookAtTarget;
		private Promise lookAtPromise;
		private Vector3 lastTargetPosition;
		/// <summary>
		/// Refreshed every 0.05 s by SampleTargetSpeed. UpdateFollow keeps chasing while
		/// targetSpeed exceeds 0.01.
		/// </summary>
		private Vector3 targetVelocity;
		private float targetSpeed;
		private float nextSpeedSampleTime;
		private Transform followTarget;
		private Transform lookAtTransform;
		private readonly FollowState followState = new FollowState();
		private readonly List<RecoilEffect> recoilEffects = new List<RecoilEffect>();


		[InspectorText("目标停止运动后镜头回到目标的时间")][Header("镜头跟随对象参数")]
		public float ReturnTime = 1.2f;

		[InspectorText("目标离开镜头中心多远后开始跟随")]
		public float StartFollowDistance;

		[InspectorText("切换目标时的镜头位置修正速度")]
		public float FindTargetReviseSpeed = 0.3f;

		[InspectorText("丢失目标后的镜头位置修正速度")]
		public float LoseTargetReviseSpeed = 0.2f;

		[InspectorText("镜头位置修正速度")]
		public float ReviseSpeed = 0.2f;

		private const float FollowDistanceTolerance = 0.0025f;

		private const float SpeedThreshold = 0.01f;

		private const float SpeedSampleInterval = 0.05f;

		[InspectorText("镜头移动到观测点的时间")][Header("镜头跟随坐标参数")]
		public float MoveToLookAtTime = 1f;

		[InspectorText("显示镜头中心")]
		public bool ShowCenter;

		/// <summary>
		/// Projection after the pitch stretch. Zoom scales rows 0 and 1 of this matrix, never of
		/// the live one, so zooms don't compound.
		/// </summary>
		private Matrix4x4 baseProjectionMatrix;
		private float zoomScale;
		private Quaternion initialRotation;
		private Texture2D screenshot;
		private bool grabScreenshotPending;
		private Camera cameraComponent;
		private List<ShakeEffect> shakeEffects = new List<ShakeEffect>();
		/// <summary>
		/// The x component is tan(yaw) and the y component is tan(pitch). Each is the sideways
		/// shift per unit of depth between two planes.
		/// </summary>
		private Vector2 viewSlope = Vector2.zero;
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so the most recently awoken camera wins.
		/// </summary>
		private static CameraController instance;
		private SpriteRenderer centerMarker;


		/// <summary>
		/// A quarter of the way from followTarget toward lookAtTransform. For example, a target at
		/// (0,0) and a look-at at (8,4) give (2,1), so the camera leads toward the look-at point.
		/// </summary>
		public Vector3 LeadOffset {
			get {
				Vector3 result;
				if ((bool)(UnityEngine.Object)lookAtTransform) {
					result = (lookAtTransform.position - followTarget.position) / 4f;
				} else {
					result = Vector3.zero;
				}
				return result;
			}
		}

		public Transform FollowTarget {
			get {
				return followTarget;
			}
			// Null leaves the state untouched, and FixedUpdate then holds position. The first
			// speed sample measures from the camera's own position, so a distant new target reads
			// as fast and is chased at once.
			set {
				followTarget = value;
				if (followTarget != null) {
					targetSpeed = 0f;
					targetVelocity = Vector3.zero;
					lastTargetPosition = transform.position;
					nextSpeedSampleTime = Time.time + 0.05f;
					ResetFollowState();
				}
			}
		}

		/// <summary>
		/// Zeroing Elapsed restarts the revise lerp, or replans the return glide, from the current
		/// position.
		/// </summary>
		public Transform LookAtTransform {
			set {
				lookAtTransform = value;
				ResetMpsElapsedTime();
			}
		}

		public float FollowDistanceSquared {
			get {
				return StartFollowDistance * StartFollowDistance;
			}
		}

		/// <summary>
		/// The outer radius of the dead zone. The camera only closes in to this distance from the
		/// target.
		/// </summary>
		public float StopFollowDistance {
			get {
				return StartFollowDistance + 0.34f;
			}
		}

		public float StopFollowDistanceSquared {
			get {
				return StopFollowDistance * StopFollowDistance;
			}
		}

		public Vector2 ViewSlope {
			get {
				return viewSlope;
			}
		}

		public Texture2D Screenshot {
			get {
				return screenshot;
			}
		}

		public Camera CameraComponent {
			get {
				return cameraComponent;
			}
		}

		public static CameraController Instance {
			get {
				return instance;
			}
		}

		public float OrthographicSize {
			get {
				return cameraComponent.orthographicSize;
			}
			// InitCameraMatrix also resets zoomScale to 1. The WorldUICamera is re-centred because
			// the ground rect changed size.
			set {
				cameraComponent.orthographicSize = value;
				InitCameraMatrix();
				ResetWorldUICameraPos();
			}
		}

		/// <summary>
		/// Priority is look-at, then follow, then hold. Effects run last so their offsets land on
		/// transform only, never in followState.Position.
		/// </summary>
		private void FixedUpdate() {
			if (lookAtTarget.HasValue) {
				UpdateMoveToLookAt(Time.deltaTime);
			} else if ((UnityEngine.Object)followTarget) {
				if (Time.time > nextSpeedSampleTime) {
					SampleTargetSpeed();
					nextSpeedSampleTime = Time.time + 0.05f;
				}
				UpdateFollow(Time.deltaTime);
			} else {
				HoldPosition();
			}
			if (shakeEffects.Count > 0) {
				UpdateShakes(Time.deltaTime);
			}
			if (recoilEffects.Count > 0) {
				UpdateRecoils(Time.deltaTime);
			}
		}

		private void Awake() {
			instance = this;
			initialRotation = transform.rotation;
			// Example: a pitch of 30° gives y ≈ 0.577, so a point 10 units deeper shifts about
			// 5.77 in y.
			viewSlope = new Vector2(Mathf.Tan(transform.eulerAngles.y * ((float)Math.PI / 180f)), Mathf.Tan(transform.eulerAngles.x * ((float)Math.PI / 180f)));
			cameraComponent = GetComponent<Camera>();
			InitCameraMatrix();
			ResetWorldUICameraPos();
			ResetFollowState();
		}

		/// <summary>
		/// Resetting first keeps repeated calls from stacking the stretch. Row 1 (vertical) is
		/// scaled by 1/cos(pitch), so a pitch of 60° doubles it.
		/// </summary>
		public void InitCameraMatrix() {
			cameraComponent.ResetProjectionMatrix();
			float a = transform.eulerAngles.x * ((float)Math.PI / 180f);
			Matrix4x4 b = cameraComponent.projectionMatrix;
			b.SetRow(1, 1f / Mathf.Cos(a) * b.GetRow(1));
			baseProjectionMatrix = b;
			cameraComponent.projectionMatrix = b;
			zoomScale = 1f;
		}

		/// <summary>
		/// Puts the child named WorldUICamera over the centre of the visible z = 0 ground, at z =
		/// -5.
		/// </summary>
		public void ResetWorldUICameraPos() {
			Rect a = GetCameraLookAtGroundRect(0f);
			Vector3 b = a.center;
			b.z = -5f;
			var c = transform.Find("WorldUICamera");
			c.position = b;
		}

		private void OnDestroy() {
			instance = null;
		}

		/// <summary>
		/// This is the same factor that InitCameraMatrix applies to projection row 1.
		/// </summary>
		public float GetCameraMatrixScale() {
			float a = transform.eulerAngles.x * ((float)Math.PI / 180f);
			return 1f / Mathf.Cos(a);
		}

		/// <summary>
		/// Rejects zero amplitude, and zero or non-positive period or duration. A Displace shake
		/// starts in a random XY direction with length equal to amplitude.
		/// </summary>
		public void Shake(float amplitude, float damping, float period, float duration, ShakeType type = ShakeType.Displace) {
			if (!Mathf.Approximately(amplitude, 0f) && !Mathf.Approximately(period, 0f) && !Mathf.Approximately(duration, 0f) && !Mathf.Approximately(duration / period, 0f) && period > 0f && duration > 0f) {
				ShakeEffect shake = new ShakeEffect(type);
				switch (type) {
				case ShakeType.Displace:
					shake.Amplitude = global::Utils.GeometryUtils.RadianToVector2(UnityEngine.Random.Range(0f, (float)Math.PI * 2f)) * amplitude;
					shake.Damping = damping;
					shake.Period = period;
					shake.Duration = duration;
					shake.Steps = shake.Duration / shake.Period;
					shake.Elapsed = 0f;
					shake.LastStep = 0;
					shakeEffects.Add(shake);
					break;
				case ShakeType.Rotation:
					shake.Amplitude = new Vector3(0f, 0f, amplitude);
					shake.Damping = damping;
					shake.Period = period;
					shake.Duration = duration;
					shake.Steps = shake.Duration / shake.Period;
					shake.Elapsed = 0f;
					shake.LastStep = 0;
					shakeEffects.Add(shake);
					break;
				}
			}
		}

		/// <summary>
		/// Iterates backwards, so removing an expired shake does not skip the next one.
		/// </summary>
		private void UpdateShakes(float deltaTime) {
			for (int i = shakeEffects.Count - 1; i > -1; i--) {
				ShakeEffect shake = shakeEffects[i];
				shake.Elapsed += deltaTime;
				if (shake.Elapsed > shake.Duration) {
					shakeEffects.Remove(shake);
				} else {
					// The phase grows by 1 every Period seconds. LastStep tracks its whole part.
					float phase = shake.Elapsed / shake.Period;
					ShakeType type = shake.Type;
					switch (type) {
					case ShakeType.Displace:
						// When phase crosses a whole number, the amplitude is spun by a random
						// angle about z, so each period swings in a new direction.
						int g = Mathf.FloorToInt(phase);
						if (g > shake.LastStep) {
							shake.LastStep = g;
							shake.Amplitude = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) * shake.Amplitude;
						}
						shake.Displacement = shake.Amplitude * Mathf.Sin((float)Math.PI * 2f * phase);
						transform.position += shake.Displacement;
						// Per-step decay. For example, damping 2 with dt 0.02 multiplies the
						// amplitude by 0.96 each step.
						shake.Amplitude *= 1f - shake.Damping * deltaTime;
						break;
					case ShakeType.Rotation:
						shake.LastStep = Mathf.FloorToInt(phase);
						shake.Displacement = shake.Amplitude * Mathf.Sin((float)Math.PI * 2f * phase);
						// This composes onto initialRotation, which the base update restored
						// earlier in the same step.
						transform.rotation = transform.rotation * Quaternion.Euler(shake.Displacement);
						shake.Amplitude *= 1f - shake.Damping * deltaTime;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Needs a nonzero x or y impulse and nonzero times. With a = -2I/T² and v0 = 2I/T, the
		/// rise ends at velocity zero with displacement exactly I.
		/// </summary>
		public void Recoil(Vector3 impulse, float riseTime, float recoveryTime) {
			if ((!Mathf.Approximately(impulse.x, 0f) || !Mathf.Approximately(impulse.y, 0f)) && !Mathf.Approximately(riseTime, 0f) && !Mathf.Approximately(recoveryTime, 0f)) {
				RecoilEffect recoil = new RecoilEffect();
				recoil.Impulse = impulse;
				recoil.RiseTime = riseTime;
				recoil.RecoveryTime = recoveryTime;
				recoil.Displacement = Vector3.zero;
				recoil.Elapsed = 0f;
				recoil.acceleration = -2f * recoil.Impulse / recoil.RiseTime / recoil.RiseTime;
				recoil.initialVelocity = -recoil.acceleration * recoil.RiseTime;
				recoil.recoveryVelocity = -recoil.Impulse / recoil.RecoveryTime;
				recoilEffects.Add(recoil);
			}
		}

		private void UpdateRecoils(float deltaTime) {
			for (int i = recoilEffects.Count - 1; i > -1; i--) {
				RecoilEffect recoil = recoilEffects[i];
				recoil.Elapsed += deltaTime;
				if (!(recoil.Elapsed > recoil.RiseTime + recoil.RecoveryTime)) {
					// Example: Impulse (1,0) with RiseTime 0.5 gives v0 = 4 and a = -8. At t =
					// 0.25 this yields 1 − 0.25 = 0.75, and at 0.5 it yields 1, before falling to
					// 0 at RiseTime + RecoveryTime.
					recoil.Displacement = (!(recoil.Elapsed <= recoil.RiseTime)) ? (recoil.Impulse + recoil.recoveryVelocity * (recoil.Elapsed - recoil.RiseTime)) : (recoil.initialVelocity * recoil.Elapsed + 0.5f * recoil.acceleration * recoil.Elapsed * recoil.Elapsed);
					transform.position += recoil.Displacement;
				} else {
					recoilEffects.Remove(recoil);
				}
			}
		}

		/// <summary>
		/// Mode None forces the next update to enter a mode afresh with Elapsed = 0.
		/// </summary>
		private void ResetFollowState() {
			followState.Mode = FollowMode.None;
			followState.Elapsed = 0f;
			followState.Acceleration = Vector3.zero;
			followState.Velocity = Vector3.zero;
			followState.Position = transform.position;
		}

		/// <summary>
		/// Shifts a world point along viewSlope by its depth relative to the camera, keeping the
		/// base z. For example, with slope y 0.5, a target at z 0 and the camera at z -10, y grows
		/// by 5.
		/// </summary>
		private Vector3 ToCameraPosition(Vector3 worldPosition) {
			Vector3 result = worldPosition;
			float depth = result.z - transform.position.z;
			result.x += viewSlope.x * depth;
			result.y += viewSlope.y * depth;
			result.z = followState.Position.z;
			return result;
		}

		private bool IsDifferent(Vector2 first, Vector2 second) {
			return Mathf.Abs(first.x - second.x) > 0.01f || Mathf.Abs(first.y - second.y) > 0.01f;
		}

		/// <summary>
		/// The Vector2 cast drops z, so depth changes don't count as motion. The step is divided by
		/// the nominal 0.05 s interval, so a 0.1-unit step reads as speed 2.
		/// </summary>
		private void SampleTargetSpeed() {
			Vector3 targetStep = (Vector2)(followTarget.position + LeadOffset - lastTargetPosition);
			targetVelocity = targetStep / 0.05f;
			targetSpeed = targetVelocity.magnitude;
			lastTargetPosition = followTarget.position + LeadOffset;
		}

		public void ResetMpsElapsedTime() {
			followState.Elapsed = 0f;
		}

		private void UpdateFollow(float deltaTime) {
			Vector3 targetPosition = followTarget.position + LeadOffset;
			Vector3 cameraTarget = ToCameraPosition(targetPosition);
			Vector3 gap = cameraTarget - followState.Position;
			float sqrMagnitude = gap.sqrMagnitude;
			// The first test is on squared distances. The camera chases while outside the stop
			// radius or while the target still moves.
			if (sqrMagnitude - StopFollowDistanceSquared > 0.0025f || targetSpeed > 0.01f) {
				// The aim point lies on the stop-radius circle, on the side facing the camera.
				// Inside the circle, the camera keeps its place.
				Vector3 revisePosition = (!(sqrMagnitude > StopFollowDistanceSquared)) ? followState.Position : (cameraTarget - gap.normalized * StopFollowDistance);
				if (followState.Mode != FollowMode.Revise) {
					followState.Mode = FollowMode.Revise;
					followState.Elapsed = 0f;
				}
				// The lerp runs from the current position each step, with a factor that grows with
				// time. At ReviseSpeed 0.2 it reaches 1 after 5 s and then snaps to the aim point.
				transform.position = ((!(ReviseSpeed * followState.Elapsed <= 1f)) ? revisePosition : Vector3.Lerp(followState.Position, revisePosition, ReviseSpeed * followState.Elapsed));
			} else {
				if (followState.Mode != FollowMode.Return) {
					followState.Mode = FollowMode.Return;
					followState.Elapsed = 0f;
				}
				if ((double)followState.Elapsed == 0.0) {
					followState.StartPosition = followState.Position;
					// This plans a glide that stops exactly on cameraTarget at ReturnTime. For a
					// distance of 3 and a time of 1.2, v0 = 5 and a ≈ -4.17.
					followState.Acceleration = -2f * (cameraTarget - followState.StartPosition) / ReturnTime / ReturnTime;
					followState.Velocity = -followState.Acceleration * ReturnTime;
				}
				// The glide aims at the target captured when it began. Once ReturnTime has passed,
				// the camera snaps to the current target.
				if (followState.Elapsed > ReturnTime) {
					transform.position = cameraTarget;
				} else {
					transform.position = followState.StartPosition + followState.Velocity * followState.Elapsed + 0.5f * followState.Acceleration * followState.Elapsed * followState.Elapsed;
				}
			}
			followState.Elapsed += deltaTime;
			transform.rotation = initialRotation;
			followState.Position = transform.position;
		}

		/// <summary>
		/// A given duration overwrites MoveToLookAtTime for later calls too. ResetFollowState
		/// zeroes Elapsed, so the glide is planned from the current base position.
		/// </summary>
		public IPromise2 MoveToLookAt(Vector3 target, float? duration = default(float?)) {
			if (duration.HasValue) {
				MoveToLookAtTime = duration.Value;
			}
			lookAtPromise = new Promise();
			lookAtTarget = target;
			ResetFollowState();
			return lookAtPromise;
		}

		/// <summary>
		/// Jumps at once and keeps the base z. Unlike LookAt, it applies no slope correction.
		/// </summary>
		public void MoveTo(Vector2 point) {
			Vector3 position = followState.Position;
			position.x = point.x;
			position.y = point.y;
			followState.Position = position;
			transform.position = position;
			transform.rotation = initialRotation;
		}

		public void LookAt(Vector3 target) {
			Vector3 position = ToCameraPosition(target);
			followState.Position = position;
			transform.position = position;
			transform.rotation = initialRotation;
		}

		/// <summary>
		/// Does not fulfill the promise. Next step, FixedUpdate falls back to follow or hold.
		/// </summary>
		public void StopLookAt() {
			lookAtTarget = default(Vector3?);
			lookAtPromise = null;
		}

		public bool IsMovingToLookAt() {
			return lookAtPromise != null;
		}

		/// <summary>
		/// Uses the same constant-deceleration glide as the return, ending at rest on the
		/// slope-corrected target.
		/// </summary>
		private void UpdateMoveToLookAt(float deltaTime) {
			if ((double)followState.Elapsed == 0.0) {
				followState.StartPosition = followState.Position;
				followState.Acceleration = -2f * (ToCameraPosition(lookAtTarget.Value) - followState.StartPosition) / MoveToLookAtTime / MoveToLookAtTime;
				followState.Velocity = -followState.Acceleration * MoveToLookAtTime;
			}
			if (followState.Elapsed > MoveToLookAtTime) {
				transform.position = ToCameraPosition(lookAtTarget.Value);
				// Must run before StopLookAt, which nulls the promise.
				lookAtPromise.Fulfill();
				StopLookAt();
			} else {
				transform.position = followState.StartPosition + followState.Velocity * followState.Elapsed + 0.5f * followState.Acceleration * followState.Elapsed * followState.Elapsed;
				followState.Elapsed += deltaTime;
			}
			transform.rotation = initialRotation;
			followState.Position = transform.position;
		}

		private void HoldPosition() {
			transform.position = followState.Position;
			transform.rotation = initialRotation;
		}

		public bool IsCameraOnEffect() {
			return shakeEffects.Count > 0 || recoilEffects.Count > 0;
		}

		/// <summary>
		/// The visible area on the plane z = groundZ, offset by the slope times the camera-to-plane
		/// depth.
		/// </summary>
		public Rect GetCameraLookAtGroundRect(float groundZ) {
			float height = cameraComponent.orthographicSize * 2f;
			float width = height * cameraComponent.aspect;
			Vector2 slopeOffset = viewSlope * (transform.position.z - groundZ);
			Vector3 position = cameraComponent.transform.position;
			return new Rect(position.x + slopeOffset.x - width / 2f, position.y + slopeOffset.y - height / 2f, width, height);
		}

		/// <summary>
		/// The screen point maps to the camera's z plane, then shifts along the slope by its depth
		/// down to groundZ.
		/// </summary>
		public Vector3 ScreenPosToWorldGroundPos(Vector2 screenPosition, float groundZ) {
			Vector3 worldPosition = cameraComponent.ScreenToWorldPoint(screenPosition);
			Vector2 slopeOffset = viewSlope * (worldPosition.z - groundZ);
			worldPosition.z = groundZ;
			return worldPosition + (Vector3)slopeOffset;
		}

		/// <summary>
		/// Matches ToCameraPosition, except that it uses the camera's current z instead of the
		/// stored base z.
		/// </summary>
		public Vector3 OffsetPosition(Vector3 position) {
			Vector2 slopeOffset = viewSlope * (position.z - transform.position.z);
			return new Vector3(position.x + slopeOffset.x, position.y + slopeOffset.y, transform.position.z);
		}

		public Vector2 GetCameraSize() {
			float height = cameraComponent.orthographicSize * 2f;
			return new Vector2(height * cameraComponent.aspect, height);
		}

		/// <summary>
		/// Recentres at once through LookAt. Scale multiplies the x and y projection rows, so 2
		/// draws everything twice as large. A negative duration applies instantly, and any other
		/// value tweens from the current zoomScale with OutExpo.
		/// </summary>
		public void Zoom(Vector3 position, float scale, float duration = -1f) {
			LookAt(position);
			if (duration < 0f) {
				Matrix4x4 matrix = baseProjectionMatrix;
				matrix.SetRow(0, matrix.GetRow(0) * scale);
				matrix.SetRow(1, matrix.GetRow(1) * scale);
				cameraComponent.projectionMatrix = matrix;
				zoomScale = scale;
			} else {
				float currentZoom = zoomScale;
				TweenSettingsExtensions.SetEase(DOTween.To(() => currentZoom, delegate(float value) {
					zoomScale = value;
					currentZoom = value;
					Matrix4x4 projectionMatrix = baseProjectionMatrix;
					projectionMatrix.SetRow(0, projectionMatrix.GetRow(0) * value);
					projectionMatrix.SetRow(1, projectionMatrix.GetRow(1) * value);
					cameraComponent.projectionMatrix = projectionMatrix;
				}, scale, duration), Ease.OutExpo);
			}
		}

		/// <summary>
		/// The old texture is destroyed at once. The new one is read in OnPostRender, after this
		/// camera has rendered.
		/// </summary>
		public void GrabScreenshot() {
			grabScreenshotPending = true;
			if ((bool)(UnityEngine.Object)screenshot) {
				UnityEngine.Object.Destroy(screenshot);
			}
		}

		private void OnPostRender() {
			if (grabScreenshotPending) {
				Texture2D texture2D = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
				texture2D.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0, false);
				texture2D.Apply();
				screenshot = texture2D;
				grabScreenshotPending = false;
			}
			if (ShowCenter) {
				// Created once and then reused. Its identity rotation keeps it untilted, and it
				// sits on the centre of the z = 0 ground rect.
				if (!centerMarker) {
					GameObject gameObject = new GameObject("CameraLookAtCenter");
					gameObject.transform.SetParent(transform, false);
					centerMarker = gameObject.AddComponent<SpriteRenderer>();
					Texture2D texture2D2 = AssetBundleManager.LoadAsset<Texture2D>("weapon_icon/飞镖");
					centerMarker.sprite = Sprite.Create(texture2D2, new Rect(0f, 0f, texture2D2.width, texture2D2.height), new Vector2(0.5f, 0.5f));
				}
				centerMarker.gameObject.SetActive(true);
				centerMarker.transform.rotation = Quaternion.identity;
				centerMarker.transform.position = GetCameraLookAtGroundRect(0f).center;
			} else if ((bool)(UnityEngine.Object)centerMarker) {
				centerMarker.gameObject.SetActive(false);
			}
		}
	}
}

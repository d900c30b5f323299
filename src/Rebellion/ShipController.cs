/*
 * Drives one organ of a boss: a Rigidbody2D ship that moves by applying constant forces from
 * coroutines, fires bullets, summons creeps and drops rockets through nine promise-returning
 * abilities, Ability0 to Ability8. The movement helpers share three coroutine handles, so starting
 * a move of one kind cancels the pending move of that kind. MoveToPositionByAccRetTime chains
 * MoveByAcc, a timed cruise and StopMoveByAcc. Start must run before any ability, because it
 * caches the body and fills bulletPoints. On death, tweens and coroutines are halted, a death and
 * transformation sequence plays behind white screen flashes, and the owning ShipAndMan is then
 * switched from organ 0 to organ 1.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using Promises;
using System;
using UnityEngine;
using Utils;

namespace Rebellion
{
	/// <summary>
	/// Awake and Stats read HealthCmp without a null check, so the attribute guarantees it is
	/// present.
	/// </summary>
	[RequireComponent(typeof(HealthCmp))]
	public class ShipController : BossOrganController
	{
		/// <summary>
		/// Base speed in units per second. Every move multiplies it by a speedScale, so MoveByAcc
		/// with speedScale 2 aims for 16.
		/// </summary>
		public float MovementSpeed = 8f;
		/// <summary>
		/// Filled in Start from the model children "bullet1" to "bullet10". The abilities use
		/// indices 0 to 8 as spawn points, and their right vectors as aim directions.
		/// </summary>
		private readonly Transform[] bulletPoints = new Transform[10];

		[HideInInspector]
		public HealthCmp Health;
		private AbilityCmp abilities;
		private Rigidbody2D body;
		/// <summary>
		/// Number of live summoned creeps. Ability4 and Ability8 both share it. It rises once per
		/// spawn and falls through each creep's Died handler.
		/// </summary>
		private int creepCount;
		private const int CreepUnitId = 10075;
		private const int BulletPointCount = 10;
		private const int MaxCreepCount = 6;

		/// <summary>
		/// Set only through the Boss setter. It is null if the assigned boss is not a ShipAndMan.
		/// </summary>
		private ShipAndMan ship;
		/// <summary>
		/// Handle of the force-applying coroutine from MoveByAcc or StopMoveByAcc, so StopAcc can
		/// cancel it.
		/// </summary>
		private Coroutine accCoroutine;
		/// <summary>
		/// Points at whichever stage of MoveToPositionByAccRetTime is pending, because each nested
		/// delay overwrites it.
		/// </summary>
		private Coroutine moveCoroutine;
		/// <summary>
		/// Shared by BackMove and RotateMove, so StopBackMove halts whichever of them started last.
		/// </summary>
		private Coroutine backMoveCoroutine;

		public override BossController Boss
		{
			get => ship;
			set => ship = value as ShipAndMan;
		}

		public override Health2 Stats => Health.UnitData;
		/// <summary>
		/// Matches the nine public methods Ability0 to Ability8.
		/// </summary>
		public override int AbilityCount() => 9;

		protected override void Awake()
		{
			base.Awake();
			Health = GetComponent<HealthCmp>();
			abilities = GetComponent<AbilityCmp>();
		}

		/// <summary>
		/// Runs after Awake, so HurtCmp is pointed at the HealthCmp cached there.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			body = GetComponent<Rigidbody2D>();
			SpineModel.PlayAnimation("idle", true, true);
			var model = transform.Find("Model");
			for (int i = 0; i < BulletPointCount; i++)
			{
				// Child i + 1 goes to slot i, so bulletPoints[0] is "bullet1".
				bulletPoints[i] = model.Find($"bullet{i + 1}");
			}
			// Marks this ship as the boss's first active organ. OnOrganDeath later switches to
			// organ 1.
			ship.SetCurrentOrgan(0);
			HurtCmp.HealthComponent = Health;
			// Zeroes any inherited velocity so the first force-based move starts from rest.
			Idle(true);
		}

		/// <summary>
		/// Creates a full-screen white UI image at zero alpha. It fades in, holds for holdTime,
		/// fades out linearly, then destroys itself and fulfils the promise. onFadedIn fires at
		/// full white, which is when callers swap scene objects unseen.
		/// </summary>
		private IPromise2 FadeWhiteOverlay(float fadeInTime, float holdTime, float fadeOutTime, TweenCallback onFadedIn = null, TweenCallback onFadeOutStart = null)
		{
			Promise Completion = new Promise();
			GameObject Overlay = new GameObject("whitebg");
			var image = Overlay.AddComponent<UnityEngine.UI.Image>();
			image.transform.SetParent(GameUI.Instance.ParentCanvas.transform, false);
			// A zero-to-one anchor range stretches the image over the whole parent canvas.
			var rectTransform = ComponentExtensions.GetOrAddComponent<RectTransform>(Overlay);
			rectTransform.anchorMin = Vector3.zero; // 设置锚点为左下角
			rectTransform.anchorMax = Vector3.one;  // 设置锚点为右上角
			rectTransform.localPosition = Vector3.zero; // 重置位置
			image.color = new Color(1f, 1f, 1f, 0f);
			var seq = DOTween.Sequence();
			Tweener fadeInTween = image.DOFade(1f, fadeInTime);
			Tweener fadeOutTween = image.DOFade(0f, fadeOutTime).SetEase(Ease.Linear);
			seq.Append(fadeInTween);
			seq.AppendInterval(holdTime);
			seq.Append(fadeOutTween);
			fadeInTween.onComplete += onFadedIn;
			fadeOutTween.OnStart(onFadeOutStart);
			// The promise resolves only after the full fade-out, not at the peak.
			fadeOutTween.onComplete += () =>
			{
				Destroy(Overlay);
				Completion.Fulfill();
			};
			return Completion;
		}

		/// <summary>
		/// 怪物死亡流程,因为没有动画,所以直接写死特效部分
		/// </summary>
		public IPromise2 DieWithAnimation()
		{
			// Resolves at the peak of the second white flash, after the boss has been replaced by
			// the transformation effects.
			Promise Completion = new Promise();
			Transform deathEffect = transform.Find("DeathEffect");
			ParticleSystem boom = deathEffect.Find("Boom").GetComponent<ParticleSystem>();
			boom.Play();
			ParticleSystem smokeEffect = deathEffect.Find("Smoke").GetComponent<ParticleSystem>();
			// Smoke starts only once the explosion's configured duration has elapsed.
			StartCoroutine(CoroutineExtensions.YieldDelay(this, boom.main.duration, () => { smokeEffect.Play(); }));
			CameraController.Instance.Shake(0.2f, 0f, 30f, boom.main.duration, CameraController.ShakeType.Displace);
			// Only the ramp and cruise time is returned. The braking afterwards is not included.
			float moveTime = MoveToPositionByAccRetTime(ship.transform.position, 4f, 2.0f, true, false, null);
			// The first fade-in lasts at least 5 seconds. For example, a move time of 3.2 gives a
			// 5-second fade, so the white peak covers the end of the move.
			FadeWhiteOverlay(moveTime > 5f ? moveTime : 5f, 0.5f, 0.5f, () =>
			{
				// After this, Unity no longer runs coroutines on this GameObject. That is why the
				// delay below is started on the spawned object's behaviour instead.
				gameObject.SetActive(false);
				GameObject changePrefab = AssetBundleManager.LoadAsset<GameObject>("boss/DysmBossChange");
				GameObject changeObject = Instantiate(changePrefab);
				changeObject.transform.position = transform.position;
				Spine.Unity.SkeletonAnimation changeAnimation = changeObject.GetComponent<Spine.Unity.SkeletonAnimation>();
				changeAnimation.StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.5f, () =>
				{
					changeAnimation.state.SetAnimation(0, "idle2", false).Complete += (Spine.TrackEntry entry) =>
					{
						Destroy(changeObject);
						Instantiate(AssetBundleManager.LoadAsset<GameObject>("boss/DysmBossChangeLight")).transform.position = transform.position;
						// The caller's completion is tied to this flash's fade-in callback, so it
						// fires at full white rather than after the fade-out.
						FadeWhiteOverlay(0.5f, 0.5f, 0.5f, () => Completion.Fulfill(), null);
					};
				}));
			}, null);
			return Completion;
		}

		protected override void OnOrganDeath(Unit2 unit)
		{
			// Tweens and every coroutine, including pending movement stages, are halted first, so
			// nothing moves the ship during the death sequence.
			transform.DOKill();
			StopAllCoroutines();
			ship.StopUseAbilityByOrder();
			SpineModel.PlayAnimation("idle", true, true);
			// The organ is switched and the kill recorded only after the whole death sequence
			// resolves.
			DieWithAnimation().AndThen(() =>
			{
				ship.SetCurrentOrgan(1);
				Debug.Log(unit.Rank);
				Debug.Log("杀死了boss，Id = " + 50003);
				ModuleLocator.Get<CollectionManager>().IncrementCreep(50003);
			});
		}

		/// <summary>
		/// Fires paired bullets every 0.2 seconds for Duration while steering toward a point near
		/// the player. The promise resolves when firing ends. The steering poll runs 0.2 seconds
		/// longer because firing starts after a 0.2-second delay.
		/// </summary>
		private IPromise2 ChargeShot(float Duration)
		{
			Promise Completion = new Promise();
			BulletData Bullet = ConfigManager.Instance.GetBulletData(16148);
			StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, Duration + 0.2f, () =>
			{
				if (ship.PlayerUnit)
				{
					Vector3 offset = transform.position - ship.PlayerUnit.transform.position;
					// Replacing y with |x| keeps the hover point on the ship's current side of the
					// player and diagonally above it. For example, offset (-3, -1) becomes (-3,
					// 3).
					offset.y = Mathf.Abs(offset.x);
					Vector3 move = ship.PlayerUnit.transform.position + offset.normalized * 4 - transform.position;
					// MoveByAcc uses only the direction of move, so the ship keeps accelerating
					// toward the hover point rather than stopping at it.
					MoveByAcc(move, 8, 1f, true, false);
				}
				return false;
			}, 0.1f, null));
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.2f, () =>
			{
				SpineModel.PlayAnimation("attack2", true, true);
				// One pair is fired per 0.2 seconds, so Duration 3 gives 15 steps.
				float stepCount = Duration / 0.2f;
				int Count = 5;
				int Index = 1;
				StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, Duration, () =>
				{
					// The spread starts wide and narrows by 2.5 degrees per pair. For Duration 3,
					// Index 1 gives ±35 degrees and Index 15 gives 0. For Duration 6 the first
					// pair opens at ±72.5 degrees. Both directions are measured from
					// bulletPoints[2].
					Vector3 leftDirection = Quaternion.Euler(0, 0, -(stepCount - Index) * Count / 2f) * bulletPoints[2].right;
					Vector3 rightDirection = Quaternion.Euler(0, 0, (stepCount - Index) * Count / 2f) * bulletPoints[2].right;
					// The left bullet spawns at bulletPoints[1] and the right one at
					// bulletPoints[2]. Both carry this unit's data as Owner.
					UnitController leftBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(Bullet.Prefab, Bullet.Id, UnitCmp.Team, bulletPoints[1].position);
					BulletCmp comp = leftBullet.GetComponent<BulletCmp>();
					leftBullet.Owner = UnitCmp.Controller.Data;
					comp.Damage = 3;
					comp.StartMoveBullet(leftDirection);
					comp.AdjustShadowPosition(0.75f);

					UnitController rightBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(Bullet.Prefab, Bullet.Id, UnitCmp.Team, bulletPoints[2].position);
					comp = rightBullet.GetComponent<BulletCmp>();
					rightBullet.Owner = UnitCmp.Controller.Data;
					comp.Damage = 3;
					comp.StartMoveBullet(rightDirection);
					comp.AdjustShadowPosition(0.75f);
					Index++;
					return false;
				}, 0.2f, () =>
				{
					// Stops the ship and restores the idle loop before the ability reports
					// completion.
					Idle(true);
					Completion.Fulfill();
				}));
			}));

			return Completion;
		}

		public IPromise2 Ability0() => ChargeShot(3f);

		/// <summary>
		/// Fires Volleys pairs 1/Volleys seconds apart. The pairs come from bulletPoints[3] and
		/// [6], and each pair is aimed along bulletPoints[Index].right, so Volleys must not exceed
		/// the array length of 10.
		/// </summary>
		private IPromise2 VolleyShot(int Volleys)
		{
			Promise Completion = new Promise();
			SpineModel.PlayAnimation("attack1", false, true);
			BulletData Bullet = ConfigManager.Instance.GetBulletData(16149);
			int Index = 0;
			StartCoroutine(CoroutineExtensions.YieldWaitUntilThenDelay(this, () =>
			{
				UnitController leftBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(Bullet.Prefab, Bullet.Id, UnitCmp.Team, bulletPoints[3].position);
				BulletCmp comp = leftBullet.GetComponent<BulletCmp>();
				leftBullet.Owner = UnitCmp.Controller.Data;
				comp.Damage = 3;
				comp.StartMoveBullet(bulletPoints[Index].right);
				comp.AdjustShadowPosition(0.75f);

				UnitController rightBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(Bullet.Prefab, Bullet.Id, UnitCmp.Team, bulletPoints[6].position);
				comp = rightBullet.GetComponent<BulletCmp>();
				rightBullet.Owner = UnitCmp.Controller.Data;
				comp.Damage = 3;
				comp.StartMoveBullet(bulletPoints[Index].right);
				comp.AdjustShadowPosition(0.75f);
				// The pre-increment counts the pair just fired. With Volleys 3, the coroutine
				// stops after the third pair.
				return ++Index >= Volleys; // 返回true表示协程停止
			}, 1f / Volleys, () => Completion.Fulfill()));

			return Completion;
		}
		public IPromise2 Ability1() => VolleyShot(3);

		public IPromise2 Ability2()
		{
			Promise Completion = new Promise();
			Vector2[] Points = new Vector2[2];
			Rect moveSpace = ship.MoveSpace;
			// Only the rectangle's corner is moved into world space. Its width and height stay as
			// authored.
			moveSpace.position = ship.transform.localToWorldMatrix.MultiplyPoint3x4(moveSpace.position);
			float distance = 20f;
			// Picks a random start inside MoveSpace, then scans whole degrees for an end point 20
			// units away that is also inside. It retries with a new start until one is found, so
			// MoveSpace's diagonal must exceed 20 or the loop never ends.
			do
			{
				Points[0] = new Vector2(UnityEngine.Random.Range(moveSpace.xMin, moveSpace.xMax), UnityEngine.Random.Range(moveSpace.yMin, moveSpace.yMax));
				for (int degree = 0; degree < 360; degree++)
				{
					float radians = degree * Mathf.Deg2Rad;
					Vector2 offset = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
					Points[1] = Points[0] + offset * distance;
					if (moveSpace.Contains(Points[1])) break;
				}
			} while (!moveSpace.Contains(Points[1]));

			// Reaching the start point gates the strafing run. The back-move and the 3-second
			// burst then run side by side.
			MoveToPositionByAcc(Points[0], 5, 1f, true, false).AndThen(() =>
			{
				// The speed is derived so the 20-unit run takes exactly 3 seconds. The firing poll
				// below uses the same 3-second span.
				BackMoveTo(Points[1], 3, false);
				SpineModel.PlayAnimation("attack2", true, true);
				// Fires a pair from bulletPoints[1] and [2] along their own right vectors every
				// 0.05 seconds.
				StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, 3, () =>
				{
					BulletData bulletData = ConfigManager.Instance.GetBulletData(16150);
					UnitController leftBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitCmp.Team, bulletPoints[1].position);
					BulletCmp comp = leftBullet.GetComponent<BulletCmp>();
					leftBullet.Owner = UnitCmp.Controller.Data;
					comp.StartMoveBullet(bulletPoints[1].right);
					comp.Damage = 3;

					bulletData = ConfigManager.Instance.GetBulletData(16150);
					UnitController rightBullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitCmp.Team, bulletPoints[2].position);
					comp = rightBullet.GetComponent<BulletCmp>();
					rightBullet.Owner = UnitCmp.Controller.Data;
					comp.StartMoveBullet(bulletPoints[2].right);
					comp.Damage = 3;
					return false;
				}, 0.05f, () =>
				{
					Idle(true);
					Completion.Fulfill();
				}));
			});
			return Completion;
		}

		public IPromise2 Ability3()
		{
			Promise Completion = new Promise();
			// An even coin flip chooses between two approach routes, Points[2] then Points[0], or
			// Points[3] then Points[1]. Each point is converted from the ship's local space to
			// world space.
			Vector2[] Waypoints = UnityEngine.Random.Range(-1f, 1f) > 0f
				? new Vector2[] { ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[2]), ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[0]) }
				: new Vector2[] { ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[3]), ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[1]) };

			// The flip step returns an already-fulfilled promise so it can sit in the sequence.
			// The second move passes faceDirection false so it keeps that flip.
			Promise.InSequence(new Func<IPromise2>[] { () => MoveToPositionByAcc(Waypoints[0], 25, 2, true, false), () =>
			{
				Promise flipped = new Promise();
				SpineModel.Flip((Vector2)ship.transform.position - (Vector2)transform.position);
				flipped.Fulfill();
				return flipped;
			}, () => MoveToPositionByAcc(Waypoints[1], 15, 1, false, false) }).AndThen(() =>
			{
				// The volley is fired from the animation's event callback, not on a timer.
				SpineModel.PlayAnimationWithEvent("attack3", () =>
				{
					// Three shots go out at +30, -30 and 0 degrees from bulletPoints[0].right, in
					// that order, 0.1 seconds apart.
					Vector2[] directions = new Vector2[]
					{
						Quaternion.Euler(0, 0, 30) * bulletPoints[0].right,
						Quaternion.Euler(0, 0, -30) * bulletPoints[0].right,
						bulletPoints[0].right
					};
					int Index = 0;
					StartCoroutine(CoroutineExtensions.YieldWaitUntilThenDelay(this, () =>
					{
						CameraController.Instance.Shake(0.1f, 0, 3, 0.1f, CameraController.ShakeType.Displace);
						BulletData bulletData = ConfigManager.Instance.GetBulletData(16151);
						UnitController bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitCmp.Team, bulletPoints[0].position);
						StarSystemBulletCmp comp = bullet.GetComponent<StarSystemBulletCmp>();
						// All of the bullet's moons are enabled before InitBullet runs.
						comp.ActiveMoonCount = comp.MoonLocalPositions.Length;
						comp.InitBullet(null);
						bullet.Owner = UnitCmp.Controller.Data;
						comp.StartMoveBullet(directions[Index]);
						comp.Damage = 3;
						return ++Index == directions.Length; // 返回true表示协程停止
					}, 0.1f, null));
				}, true, 1f, true).AndThen((finished) =>
				{
					// The ability resolves only when the animation reports it finished. Otherwise
					// the promise stays pending.
					if (!finished) return;
					Completion.Fulfill();
				});
			});
			return Completion;
		}

		/// <summary>
		/// Summons up to three pairs of creeps, 1/3 second apart. Left creeps spawn at
		/// bulletPoints[3..5] and right creeps at [6..8]. The promise resolves after one second
		/// whether or not spawning has ended.
		/// </summary>
		public IPromise2 Ability4()
		{
			// An already-resolved promise lets the caller move on without playing the animation.
			if (creepCount >= MaxCreepCount) // 限制召怪数量
			{
				return Promise.AlreadyResolved();
			}
			Promise Completion = new Promise();
			int Index = 0;
			MapSystem maps = MapSystem.Instance2;
			UnitSpawnMgr unitSpawner = UnitSpawnMgr.Instance;
			SpineModel.PlayAnimation("attack1", false, true);

			StartCoroutine(CoroutineExtensions.YieldWaitUntilThenDelay(this, () =>
			{
				Vector3 position = bulletPoints[Index + 3].position;
				// Each creep is registered to the room containing its spawn point.
				int mapIndex = maps.Maps.FindRoomAt(position);
				UnitController leftCreep = unitSpawner.SpawnCreep(CreepUnitId, position, mapIndex, UnitKind.Creep, true);
				leftCreep.GetComponent<AiBrain>().ResumeAi();
				leftCreep.Owner = UnitCmp.Controller.Data;
				leftCreep.GetComponent<DeathComponent>().Died += OnLeftCreepKilled;
				// The local function captures this controller, so every death lowers the shared
				// counter.
				void OnLeftCreepKilled(Unit2 unit) => creepCount--;
				// The cap is checked after every single spawn. For example, with creepCount at 3,
				// the spawns go left (4), right (5), left (6), and then it stops mid-pair.
				if (++creepCount >= MaxCreepCount) return true;

				position = bulletPoints[Index + 6].position;
				mapIndex = maps.Maps.FindRoomAt(position);
				UnitController rightCreep = unitSpawner.SpawnCreep(CreepUnitId, position, mapIndex, UnitKind.Creep, true);
				rightCreep.GetComponent<AiBrain>().ResumeAi();
				rightCreep.Owner = UnitCmp.Controller.Data;
				rightCreep.GetComponent<DeathComponent>().Died += OnRightCreepKilled;
				void OnRightCreepKilled(Unit2 unit) => creepCount--;

				if (++creepCount >= MaxCreepCount) return true;
				// Index 0 to 2 gives at most three pairs.
				return ++Index > 2; // 返回true表示协程停止
			}, 1f / 3, null));
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, () =>
			{
				Completion.Fulfill();
			}));
			return Completion;
		}

		/// <summary>
		/// Makes one or two repositioning moves, then a bombing pass across the centre of MoveSpace
		/// while dropping rockets. It then climbs, and finally returns to the ship's origin, where
		/// the promise resolves.
		/// </summary>
		private IPromise2 Wander()
		{
			Promise Completion = new Promise();
			Vector2[] Waypoints = new Vector2[] { ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[4]), ship.transform.localToWorldMatrix.MultiplyPoint3x4(ship.Points[5]) };
			// Shuffling randomizes which waypoint is visited first.
			RandomHelper.Shuffle(Waypoints);
			// The integer overload excludes the upper bound, so moveCount is 1 or 2.
			int moveCount = UnityEngine.Random.Range(1, 3);
			Func<IPromise2>[] moves = new Func<IPromise2>[moveCount];
			moves[0] = () => MoveToPositionByAcc(Waypoints[0], 25, 1.5f, true, false);
			if (moveCount == 2) moves[1] = () => MoveToPositionByAcc(Waypoints[1], 50, 10, true, false);
			Promise.InSequence(moves).AndThen(() =>
			{
				Rect area = ship.MoveSpace;
				area.position = ship.transform.localToWorldMatrix.MultiplyPoint3x4(area.position);
				// Aims within ±3.4 units of the centre of MoveSpace on each axis.
				Vector3 targetPoint = area.center + new Vector2(UnityEngine.Random.Range(-3.4f, 3.4f), UnityEngine.Random.Range(-3.4f, 3.4f));
				Vector3 toTarget = targetPoint - transform.position;
				SpineModel.Flip(toTarget);
				float moveTime = MoveByAcc(toTarget, 15, 2, false, false);
				// Steering starts only once MoveByAcc's ramp time has passed.
				StartCoroutine(CoroutineExtensions.YieldDelay(this, moveTime, () =>
				{
					float Elapsed = 0;
					float PulseInterval = UnityEngine.Random.Range(0.1f, 0.15f);
					StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, () =>
					{
						// 使用飞船前进方向和飞船指向目标方向的夹角决定左右旋转
						float angle = GeometryUtils.SignedAngleBetween(body.velocity, targetPoint - transform.position);
						// Once the target lies 90 degrees or more off the current velocity, the
						// ship has passed it, and the pass ends.
						if (angle >= 90 || angle <= -90) return true;

						// A sideways force turns the velocity toward the target each frame.
						if (angle > 0) Steer(FacingDirection.CounterClockwise, 5); // 反时针
						else if (angle < 0) Steer(FacingDirection.Clockwise, 5); // 顺时针

						return DropRocketOnPulse();
					}, () =>
					{
						// After the pass, the ship accelerates upward at speedScale 4.
						MoveByAcc(Vector2.up, 20, 4, true, false);
						// Rockets keep dropping for one more second, since DropRocketOnPulse never
						// returns true.
						StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, 1, DropRocketOnPulse, null));
						StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.5f, () =>
						{
							MoveToPositionByAcc(ship.transform.position, 5, 1, true, false).AndThen(() =>
							{
								Completion.Fulfill();
							});
						}));
					}));

					// Casts "drop_rocket" at the ship's position every 0.1 to 0.15 seconds, only
					// while inside area. It always returns false, so the pass ends only through
					// the angle test or the timeout.
					bool DropRocketOnPulse()
					{
						if (Elapsed > PulseInterval && area.Contains(transform.position))
						{
							Elapsed = 0;
							PulseInterval = UnityEngine.Random.Range(0.1f, 0.15f);
							abilities.GetAbilityByName("drop_rocket").CastAtPoint(transform.position);
						}
						Elapsed += Time.deltaTime;
						return false;
					}
				}));
			});
			return Completion;
		}
		public IPromise2 Ability5() => Wander();

		public IPromise2 Ability6() => ChargeShot(6f);

		public IPromise2 Ability7() => VolleyShot(4);

		/// <summary>
		/// Same as Ability4 but spawns unit 10044. The creepCount cap is shared, so creeps from
		/// either ability count toward it.
		/// </summary>
		public IPromise2 Ability8()
		{
			if (creepCount >= MaxCreepCount)
			{
				return Promise.AlreadyResolved();
			}
			Promise Completion = new Promise();
			int Index = 0;
			MapSystem maps = MapSystem.Instance2;
			UnitSpawnMgr unitSpawner = UnitSpawnMgr.Instance;
			SpineModel.PlayAnimation("attack1", false, true);
			StartCoroutine(CoroutineExtensions.YieldWaitUntilThenDelay(this, () =>
			{
				Vector3 position = bulletPoints[Index + 3].position;
				int mapIndex = maps.Maps.FindRoomAt(position);
				UnitController leftCreep = unitSpawner.SpawnCreep(10044, position, mapIndex, UnitKind.Creep, true);
				leftCreep.GetComponent<AiBrain>().ResumeAi();
				leftCreep.Owner = UnitCmp.Controller.Data;
				leftCreep.GetComponent<DeathComponent>().Died += OnLeftSideCreepKilled;
				void OnLeftSideCreepKilled(Unit2 unit) => creepCount--;
				if (++creepCount >= MaxCreepCount) return true;

				position = bulletPoints[Index + 6].position;
				mapIndex = maps.Maps.FindRoomAt(position);
				UnitController rightCreep = unitSpawner.SpawnCreep(10044, position, mapIndex, UnitKind.Creep, true);
				rightCreep.GetComponent<AiBrain>().ResumeAi();
				rightCreep.Owner = UnitCmp.Controller.Data;
				rightCreep.GetComponent<DeathComponent>().Died += OnRightSideCreepKilled;
				void OnRightSideCreepKilled(Unit2 unit) => creepCount--;

				if (++creepCount >= MaxCreepCount) return true;
				return ++Index > 2; // 返回true表示协程停止
			}, 1f / 3, null));
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, () =>
			{
				Completion.Fulfill();
			}));
			return Completion;
		}

		/// <summary>
		/// Only the velocity is zeroed. A running force coroutine keeps pushing until stopped.
		/// </summary>
		public void Idle(bool playIdle = false)
		{
			if (playIdle) SpineModel.PlayAnimation("idle", true, true);
			body.velocity = Vector2.zero;
		}

		/// <summary>
		/// Applies one constant force each step so the velocity goes from its current value to
		/// MovementSpeed * speedScale along the direction in the returned time, then snaps it
		/// exactly. For example, from rest with MovementSpeed 8, scale 1 and acceleration 4, the
		/// time is 2 seconds.
		/// </summary>
		public float MoveByAcc(Vector2 direction, float acceleration, float speedScale = 1, bool faceDirection = true, bool playIdle = false)
		{
			// Cancels any previous force so two accelerations never stack.
			StopAcc();
			if (playIdle) SpineModel.PlayAnimation("idle", true, true);
			if (faceDirection) SpineModel.Flip(direction); // 朝向移动方向
			Vector2 currentVelocity = body.velocity;
			Vector2 targetVelocity = MovementSpeed * speedScale * direction.normalized;
			Vector2 deltaVelocity = targetVelocity - currentVelocity;
			float deltaSpeed = deltaVelocity.magnitude;
			float time = (targetVelocity - currentVelocity).magnitude / acceleration;
			// Force is direction times acceleration times mass, so the change in velocity per
			// second equals acceleration whatever the body's mass.
			Vector2 force = deltaVelocity * acceleration / deltaSpeed * body.mass;
			accCoroutine = StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, time, () =>
			{
				body.AddForce(force);
				return false;
			}, () =>
			{
				// Snapping removes the error left by the frame-based timing.
				body.velocity = targetVelocity;
			}));
			return time;
		}

		/// <summary>
		/// A force at right angles to the velocity mostly turns its direction rather than its
		/// speed. Clockwise rotates by -90 degrees and CounterClockwise by +90.
		/// </summary>
		private void Steer(FacingDirection direction, float acceleration)
		{
			switch (direction)
			{
				case FacingDirection.Clockwise:
					{
						Vector2 steerForce = Quaternion.Euler(0f, 0f, -90f) * body.velocity.normalized * acceleration * body.mass;
						body.AddForce(steerForce);
						break;
					}
				case FacingDirection.CounterClockwise:
					{
						Vector2 steerForce = Quaternion.Euler(0f, 0f, 90f) * body.velocity.normalized * acceleration * body.mass;
						body.AddForce(steerForce);
						break;
					}
			}
		}

		/// <summary>
		/// Brakes with constant deceleration to rest and returns the time taken. For example, speed
		/// 8 at acceleration 4 takes 2 seconds.
		/// </summary>
		public float StopMoveByAcc(float acceleration)
		{
			StopAcc();
			float time = body.velocity.magnitude / acceleration;
			Vector2 brakeForce = -acceleration * body.velocity.normalized * body.mass;
			accCoroutine = StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, time, () =>
			{
				body.AddForce(brakeForce);
				return false;
			}, () =>
			{
				// 保证计时误差，直接修正
				body.velocity = Vector2.zero;
			}));
			return time;
		}

		public void StopAcc()
		{
			if (accCoroutine != null)
			{
				StopCoroutine(accCoroutine);
			}
		}

		/// <summary>
		/// Wraps MoveToPositionByAccRetTime so that arrival, including braking, resolves the
		/// promise.
		/// </summary>
		public IPromise2 MoveToPositionByAcc(Vector2 target, float acceleration, float speedScale = 1, bool faceDirection = true, bool playIdle = false)
		{
			Promise Completion = new Promise();
			MoveToPositionByAccRetTime(target, acceleration, speedScale, faceDirection, playIdle, () =>
			{
				Completion.Fulfill();
			});

			return Completion;
		}

		/// <summary>
		/// Plans an accelerate, cruise and brake trip to target. It returns the ramp plus cruise
		/// time, and calls onArrived after the braking too.
		/// </summary>
		public float MoveToPositionByAccRetTime(Vector2 target, float acceleration, float speedScale = 1, bool faceDirection = true, bool playIdle = false, Action onArrived = null)
		{
			// This also zeroes the velocity, so MoveByAcc below always starts from rest and the
			// ramp time holds.
			StopMoveToPosition();
			Vector2 offset = target - (Vector2)transform.position;
			float distance = offset.magnitude;
			float maxSpeed = MovementSpeed * speedScale;
			// Despite its name, cruiseTime holds the time to reach maxSpeed, and it is reused as
			// the braking time.
			float cruiseTime = maxSpeed / acceleration;
			// Speeding up and braking each cover half of acceleration * t², so together they cover
			// acceleration * t².
			float rampDistance = acceleration * cruiseTime * cruiseTime;
			float accelerationTime;
			// For a short trip there is no cruise. Braking begins at sqrt(distance /
			// acceleration). For example, distance 9 at acceleration 4 brakes at 1.5 seconds and
			// arrives at 3 seconds.
			if (rampDistance > distance)
			{
				cruiseTime = Mathf.Sqrt(distance / acceleration);
				accelerationTime = 0;
			}
			else
			{
				// For a long trip with MovementSpeed 8, scale 1, acceleration 4 and distance 20,
				// the ramp covers 16 units. The remaining 4 units take 0.5 seconds at 8 units per
				// second, so the method returns 2.5 and onArrived fires at 4.5 seconds.
				float remainingDistance = distance - rampDistance;
				accelerationTime = remainingDistance / maxSpeed;
			}
			MoveByAcc(offset, acceleration, speedScale, faceDirection, playIdle);
			//计算用时
			moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, cruiseTime, () =>
			{
				// Each stage stores its coroutine in moveCoroutine, so StopMoveToPosition can
				// cancel the trip at any point.
				if (accelerationTime > 0) moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, accelerationTime, () =>
				{
					StopMoveByAcc(acceleration);
					if (onArrived != null) moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, cruiseTime, onArrived));
				}));
				else
				{
					StopMoveByAcc(acceleration);
					if (onArrived != null) moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, cruiseTime, onArrived));
				}
			}));
			return cruiseTime + accelerationTime;
		}

		/// <summary>
		/// Chooses speedScale so the whole offset is covered in moveTime. For example, 20 units in
		/// 3 seconds with MovementSpeed 8 gives a scale of about 0.83.
		/// </summary>
		public IPromise2 BackMoveTo(Vector2 target, float moveTime, bool playIdle = false)
		{
			Vector2 offset = target - (Vector2)transform.position;
			return BackMove(offset, moveTime, offset.magnitude / moveTime / MovementSpeed, playIdle);
		}

		/// <summary>
		/// Moves the transform directly, not through forces, along a straight line with a sideways
		/// sine wobble. The ship faces away from the direction of travel.
		/// </summary>
		public IPromise2 BackMove(Vector2 direction, float moveTime, float speedScale = 1, bool playIdle = false)
		{
			Promise Completion = new Promise();
			StopBackMove();
			Vector2 normalized = direction.normalized;
			SpineModel.Flip(-normalized);
			// Each wobble cycle lasts 0.7 seconds and swings up to 2 units to either side.
			float duration = 0.7f, wobbleAmplitude = 2;
			Vector2
				start = transform.position, sideDirection = new Vector2(normalized.y, -normalized.x),
				velocity = normalized * MovementSpeed * speedScale;
			float Elapsed = 0;
			backMoveCoroutine = StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, moveTime, () =>
			{
				// Position is computed from the start point, not added to the previous frame, so
				// timing errors do not build up.
				Vector2 basePosition = start + velocity * Elapsed;
				float wobble = Mathf.Sin(Elapsed / duration * 2 * Mathf.PI);
				transform.position = basePosition + sideDirection * wobble * wobbleAmplitude;
				Elapsed += Time.deltaTime;
				return false;
			}, () =>
			{
				Completion.Fulfill();
			}));
			return Completion;
		}

		/// <summary>
		/// Moves the transform along the direction while it circles at a radius of 2, making one
		/// turn per second. It shares the back-move handle.
		/// </summary>
		public IPromise2 RotateMove(Vector2 direction, float moveTime, float speedScale = 1, bool playIdle = false)
		{
			Promise Completion = new Promise();
			Vector2 normalized = direction.normalized;
			SpineModel.Flip(-normalized);
			Vector2 start = transform.position;
			float Elapsed = 0;
			Vector2 velocity = normalized * MovementSpeed * speedScale;
			float radius = 2;
			float angularSpeed = 2 * Mathf.PI;
			backMoveCoroutine = StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, moveTime, () =>
			{
				Vector2 basePosition = start + velocity * Elapsed;
				Vector2 orbit = new Vector2(Mathf.Cos(Elapsed * angularSpeed), Mathf.Sin(Elapsed * angularSpeed)) * radius;
				transform.position = basePosition + orbit;
				Elapsed += Time.deltaTime;
				return false;
			}, () =>
			{
				Completion.Fulfill();
			}));
			return Completion;
		}

		public void StopBackMove()
		{
			if (backMoveCoroutine != null)
			{
				StopCoroutine(backMoveCoroutine);
			}
		}

		/// <summary>
		/// Cancels the planned trip and its force, and leaves the ship at rest.
		/// </summary>
		public void StopMoveToPosition()
		{
			if (moveCoroutine != null)
			{
				StopCoroutine(moveCoroutine);
			}
			StopAcc();
			Idle(false);
		}

		/// <summary>
		/// At zero health or below it triggers death. Otherwise a phase check may switch the ship's
		/// abilities. The boss health bar is refreshed either way.
		/// </summary>
		public override void OnTakeDamage(Unit2 attacker, DamageInfo damageInfo)
		{
			if (Health.UnitData.Current <= 0)
			{
				DieComp.Die(null, null, true);
			}
			// 技能发动阶段流程
			else if (ship.Testphase()) ship.TurnAbilities(ship.Phase, true);

			BossMessageUI messageUI = BossMessageUI.Instance;
			if (messageUI) messageUI.SetBossMessage(Health.UnitData, false, 0);
		}

		/// <summary>
		/// Clears the ship's tweens and coroutines and makes it invincible for 4 seconds. The
		/// promise resolves at once, not when the invincibility ends.
		/// </summary>
		public IPromise2 TurnAbilities()
		{
			Promise Completion = new Promise();
			DOTween.Kill(GetInstanceID(), false);
			// Runs before the timer starts so it does not cancel it. A later StopAllCoroutines
			// within the 4 seconds would cancel it and leave the ship invincible.
			StopAllCoroutines();
			Invincible(true);
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, new Action(EndInvincible)));
			Completion.Fulfill();
			return Completion;
		}
		private void EndInvincible()
		{
			Invincible(false);
		}
	}
}

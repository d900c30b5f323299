/*
 * Runs one guard organ of a swordsman boss. Each numbered ability method returns a promise that
 * resolves when its animation chain ends, so a caller can sequence the moves. Movement sets the
 * Rigidbody2D's velocity. The timed Move overload zeroes the velocity after a delay and resolves
 * its own promise, and the abilities chain on that promise. Attacks either spawn configured
 * bullets through the spawn root or trigger patterns on the danmaku component. Incoming damage is
 * forwarded to the master SwordmanController, and organ death stops tweens, coroutines and
 * patterns, then disables the body collider.
 */
using System;
using Promises;
using DG.Tweening;
using Rebellion.AssetBundles;
using UnityEngine;
using Geometry;
using Rebellion.Danmaku;

namespace Rebellion
{
/// <summary>
/// Unity adds the three required components when the script is attached. Awake also fetches
/// Rigidbody2D, ShieldCmp and DanmakuCmp, which are not required here, so they must already be
/// present on the object.
/// </summary>
[RequireComponent(typeof(InputCmp))]
[RequireComponent(typeof(AbilityCmp))]
[RequireComponent(typeof(WeaponCmp))]
public class SwordmanGuardController : BossOrganController
{
	/// <summary>
	/// Child Model/Bullet1; bullets from both FireBullet and FireWaveBullets start at its position.
	/// </summary>
	private Transform bulletSpawnPoint;

	private Rigidbody2D body;

	private WeaponCmp weaponCmp;

	private AbilityCmp abilityCmp;

	private InputCmp inputCmp;

	/// <summary>
	/// Set only through the Boss setter with an `as` cast, so it becomes null if the assigned boss
	/// is not a SwordmanController.
	/// </summary>
	private SwordmanController master;

	private DanmakuCmp danmakuCmp;

	private ShieldCmp shieldCmp;

	/// <summary>
	/// True selects boss message slot 1, false selects slot 2.
	/// </summary>
	public bool isLeft;

	private HealthCmp healthCmp;

	/// <summary>
	/// Captured in Start; Ability4 walks back to it.
	/// </summary>
	private Vector3 homePosition;

	private Coroutine moveCoroutine;

	public override BossController Boss
	{
		get
		{
			return master;
		}
		set
		{
			master = (value as SwordmanController);
		}
	}

	/// <summary>
	/// healthCmp is assigned in Start, so reading this before Start throws a
	/// NullReferenceException.
	/// </summary>
	public override Health2 Stats
	{
		get
		{
			return healthCmp.UnitData;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Needs a child named Model that has a Bullet1 child; if Model is missing, model.Find
		// throws.
		Transform model = base.transform.Find("Model");
		bulletSpawnPoint = model.Find("Bullet1");
		body = GetComponent<Rigidbody2D>();
		weaponCmp = GetComponent<WeaponCmp>();
		abilityCmp = GetComponent<AbilityCmp>();
		inputCmp = GetComponent<InputCmp>();
		shieldCmp = GetComponent<ShieldCmp>();
		danmakuCmp = GetComponent<DanmakuCmp>();
	}

	protected override void Start()
	{
		base.Start();
		SpineModel.PlayAnimation("idle1", true, true);
		DamageSource = new DamageInfo(4f, 0f, false, DamageKind.Normal, true);
		healthCmp = GetComponent<HealthCmp>();
		// Routes hurt handling to this organ's own health component.
		HurtCmp.HealthComponent = healthCmp;
		Damage2 damage = new Damage2(4f);
		// FireWaveBullets reads this Damage2 value back as its bullet damage.
		UnitCmp.Controller.Data.AddComponent(damage);
		homePosition = base.transform.position;
	}

	public override int AbilityCount()
	{
		return 5;
	}

	/// <summary>
	/// Dashes toward a point jittered up to 0.5 units around the player. The planned length is
	/// MovementSpeed × 1 s = 12 units, clipped to the master's move space when the end falls
	/// outside it. Danmaku pattern 0 fires in the dash direction.
	/// </summary>
	public IPromise2 Ability0()
	{
		Promise promise = new Promise();
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector2 direction = (Vector2)(target.transform.position + UnityEngine.Random.insideUnitSphere * 0.5f - base.transform.position);
			direction.Normalize();
			SpineModel.Flip(direction);
			// MoveSpace is relative to the master, so it is shifted by the master's position into
			// world space.
			Rect moveSpace = master.MoveSpace;
			moveSpace.position += (Vector2)master.transform.position;
			float duration = 1f;
			Vector2 start = base.transform.position;
			Vector2 targetPoint = start + direction * MovementSpeed * duration;
			Vector2[] points;
			// The end point is clipped only when the segment crosses the boundary exactly once;
			// otherwise the unclipped point is kept.
			if (!moveSpace.Contains(targetPoint) && GeometryUtil.IntersectRect(moveSpace, new LineSegment(start, targetPoint), out points) == 1)
			{
				targetPoint = points[0];
			}
			float distance = Vector2.Distance(start, targetPoint);
			ShowAttackRange(direction, 0.7f, distance, 1f);
			// Recomputed so the speed stays constant: a dash clipped to 6 units lasts 6 / 12 = 0.5
			// s.
			duration = distance / MovementSpeed;
			SpineModel.PlayAnimation("attack1", false, true).Then(delegate(bool completed)
			{
				this.SpineModel.PlayAnimation("attack11", true, true);
				this.Move(duration, direction, 1f, false).Then(delegate()
				{
					// Snaps to the exact planned end, removing drift from velocity integration.
					this.transform.position = targetPoint;
					this.SpineModel.PlayAnimation("attack111", false, true).Then(delegate(bool finished)
					{
						this.PlayIdleOrDie();
						promise.Resolve();
					});
				});
				// Runs as soon as the dash starts, not after it ends.
				this.danmakuCmp.SetDirect(0, direction);
				this.danmakuCmp.Play(0);
			});
		}
		else
		{
			// With no player, resolves immediately so a sequencer waiting on the promise
			// continues.
			promise.Resolve();
		}
		return promise;
	}

	/// <summary>
	/// Loads the prefab from the asset bundle and registers a TrashMan recycle bin once per path.
	/// It then spawns a pooled instance placed `distance` along `direction` from the current
	/// position and returns it to the pool after 1 s. Only direction and distance affect the
	/// result.
	/// </summary>
	private void ShowAttackRange(Vector2 direction, float duration, float distance, float width = 0.15f)
	{
		string effectPath = "ability/WolfKingAttackRangeShowEffect";
		GameObject effectPrefab = AssetBundleManager.LoadAsset<GameObject>(effectPath);
		if (TrashMan.recycleBinForGameObjectName(effectPath) == null)
		{
			TrashMan.manageRecycleBin(new TrashManRecycleBin(effectPrefab, effectPath));
		}
		GameObject effect = TrashMan.spawn(effectPath, default(Vector3), default(Quaternion));
		effect.transform.position = (Vector2)base.transform.position + direction * distance;
		TrashMan.despawnAfterDelay(effect, 1f);
	}

	/// <summary>
	/// Steps toward the player at half speed for 0.5 s, then re-aims. If the unit data is active it
	/// resolves without attacking. Otherwise the attack2 event fires bullet 16099 straight, and 0.5
	/// s later a second one rotated by a random integer in [-30, 30).
	/// </summary>
	public IPromise2 Ability1()
	{
		Promise promise = new Promise();
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector2 direction = (Vector2)(target.transform.position - base.transform.position);
			direction.Normalize();
			SpineModel.Flip(direction);
			Move(0.5f, direction, 0.5f, true).Then(delegate()
			{
				// Reassigns the captured variable, so the event callbacks below use the refreshed
				// aim.
				direction = (Vector2)(target.transform.position - this.transform.position);
				direction.Normalize();
				if (this.Unit.Controller.Data.IsActive)
				{
					promise.Resolve();
					return;
				}
				direction = (Vector2)(target.transform.position - this.transform.position);
				direction.Normalize();
				this.SpineModel.Flip(direction);
				this.SpineModel.PlayAnimationWithEvent("attack2", delegate
				{
					int bulletId = 16099;
					this.FireBullet(bulletId, direction);
					this.StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, delegate
					{
						Vector2 spreadDirection = global::Utils.GeometryUtils.RotateVector2(direction, UnityEngine.Random.Range(-30, 30));
						this.FireBullet(bulletId, spreadDirection);
					}));
				}, true, 1f, true).Then(delegate(bool finished)
				{
					this.PlayIdleOrDie();
					promise.Resolve();
				});
			});
		}
		else
		{
			promise.Resolve();
		}
		return promise;
	}

	/// <summary>
	/// Spawns as UnitKind.Creep at the spawn point. Its rotation comes from atan2: direction (0, 1)
	/// gives 90. Damage is fixed at 3, while wave bullets use the Damage2 value.
	/// </summary>
	private void FireBullet(int bulletId, Vector2 direction)
	{
		BulletData bulletData = ConfigManager.Instance.GetBulletData(bulletId);
		UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitKind.Creep, bulletSpawnPoint.position);
		unitController.transform.localScale = Vector3.one;
		unitController.GetComponent<DeathComponent>().DestoryOnDeath = true;
		float z = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		unitController.transform.rotation = Quaternion.AngleAxis(z, Vector3.forward);
		BulletCmp bullet = unitController.GetComponent<BulletCmp>();
		unitController.Owner = Unit.Controller.Data;
		bullet.Damage = 3f;
		bullet.AdjustShadowPosition(0.75f);
		// Speed comes from the bullet's config entry.
		unitController.GetComponent<BaseMove>().Move(direction, bulletData.Speed);
		bullet.InitLifeTime();
		bullet.StartLife();
	}

	/// <summary>
	/// Same approach step and active check as Ability1, but the attack3 event aims danmaku pattern
	/// 1 at the player.
	/// </summary>
	public IPromise2 Ability2()
	{
		Promise promise = new Promise();
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector2 direction = (Vector2)(target.transform.position - base.transform.position);
			direction.Normalize();
			SpineModel.Flip(direction);
			Move(0.5f, direction, 0.5f, true).Then(delegate()
			{
				direction = (Vector2)(target.transform.position - this.transform.position);
				direction.Normalize();
				if (this.Unit.Controller.Data.IsActive)
				{
					promise.Resolve();
					return;
				}
				this.SpineModel.Flip(direction);
				this.SpineModel.PlayAnimationWithEvent("attack3", delegate
				{
					this.danmakuCmp.SetDirect(1, direction);
					this.danmakuCmp.Play(1);
				}, true, 1f, true).Then(delegate(bool finished)
				{
					this.PlayIdleOrDie();
					promise.Resolve();
				});
			});
		}
		else
		{
			promise.Resolve();
		}
		return promise;
	}

	/// <summary>
	/// Attacks without moving; the attack4 event fires a wave line of 16107 bullets ending with one
	/// 16108. It does not call PlayIdleOrDie afterwards.
	/// </summary>
	public IPromise2 Ability3()
	{
		Promise promise = new Promise();
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector2 direction = (Vector2)(target.transform.position - base.transform.position);
			direction.Normalize();
			SpineModel.Flip(direction);
			SpineModel.PlayAnimationWithEvent("attack4", delegate
			{
				this.FireWaveBullets(direction, 16107, 16108);
			}, true, 1f, true).Then(delegate(bool finished)
			{
				promise.Resolve();
			});
		}
		else
		{
			promise.Resolve();
		}
		return promise;
	}

	/// <summary>
	/// Shows a range marker, and after the 0.5 s warning linecasts 50 units against the
	/// bullet-object layer. It spawns floor(distance / 0.8) + 1 bullets with speeds i × 0.8 / 0.5 =
	/// 1.6i, so after 0.5 s bullet i sits i × 0.8 along the line. A hit at 4 units gives 6 bullets
	/// at 0.1, 1.6, 3.2, 4.8, 6.4 and 8.0.
	/// </summary>
	private void FireWaveBullets(Vector2 direction, int bulletId, int lastBulletId)
	{
		direction.Normalize();
		float warningTime = 0.5f;
		this.ShowAttackRange(direction, warningTime, 30f, 0.15f);
		base.StartCoroutine(CoroutineExtensions.YieldDelay(this, warningTime, delegate
		{
			Unit2 owner = this.Unit.Controller.Data;
			Vector2 start = bulletSpawnPoint.position;
			Vector2 end = start + direction * 50f;
			RaycastHit2D raycastHit2D = Physics2D.Linecast(start, end, 1 << GameLayers.BulletObjectLayer);
			Vector2 point = raycastHit2D.point;
			float spacing = 0.8f;
			int bulletCount = (int)((point - start).magnitude / spacing) + 1;
			float travelTime = 0.5f;
			float z = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
			BulletData bulletData = ConfigManager.Instance.GetBulletData(bulletId);
			for (int i = 0; i < bulletCount; i++)
			{
				float speed = i * spacing / travelTime;
				if (i == 0)
				{
					// Speed would be 0 for index 0, so the first bullet gets a small nonzero speed
					// instead.
					speed = 0.1f;
				}
				if (i == bulletCount - 1)
				{
					// Only the final iteration uses the last bullet's data.
					bulletData = ConfigManager.Instance.GetBulletData(lastBulletId);
				}
				// Spawns on the owner's team, unlike FireBullet's Creep kind.
				UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, owner.Team, start);
				unitController.transform.localScale = Vector3.one;
				unitController.GetComponent<DeathComponent>().DestoryOnDeath = true;
				unitController.transform.rotation = Quaternion.AngleAxis(z, Vector3.forward);
				BulletCmp bullet = unitController.GetComponent<BulletCmp>();
				unitController.Owner = owner;
				bullet.Damage = owner.FindComponent<Damage2>().Value;
				bullet.AdjustShadowPosition(0.75f);
				unitController.GetComponent<BaseMove>().Move(direction, speed);
				bullet.InitLifeTime();
				bullet.StartLife();
			}
		}));
	}

	/// <summary>
	/// Spawns bullet 16056 8 units from the player on the guard's side, or 12 units above the room
	/// centre when there is no player, and sends it toward the player. After attack2 the guard
	/// teleports to the bullet. The attack event then stops the bullet, plays its danmaku pattern 1
	/// and hides it. The promise resolves 2.5 s after idling.
	/// </summary>
	public IPromise2 Ability4_()
	{
		Vector2 spawnPosition = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
		spawnPosition.y += 12f;
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector3 fromTarget = this.transform.position - target.transform.position;
			spawnPosition = (Vector2)(target.transform.position + fromTarget.normalized * 8f);
		}
		BulletData bulletData = ConfigManager.Instance.GetBulletData(16056);
		UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitCmp.Controller.Data.Team, spawnPosition);
		unitController.Owner = UnitCmp.Controller.Data;
		BulletCmp homingBullet = unitController.GetComponent<BulletCmp>();
		homingBullet.Damage = 3f;
		if (target)
		{
			homingBullet.StartMoveBullet(target.transform.position - homingBullet.transform.position);
		}
		else
		{
			homingBullet.StartMoveBullet(Vector2.right);
		}
		homingBullet.AdjustShadowPosition(0.75f);
		Promise promise = new Promise();
		SpineModel.PlayAnimation("attack2", false, true).Then(delegate(bool completed)
		{
			// An interrupted animation ends the chain here without resolving the promise.
			if (!completed)
			{
				return;
			}
			Vector3 position = homingBullet.transform.position;
			this.transform.position = position;
			this.SpineModel.PlayAnimation("attack10", false, true).Then(delegate(bool started)
			{
				this.SpineModel.PlayAnimationWithEvent("attack", delegate
				{
					homingBullet.GetComponent<BaseMove>().OnExit();
					homingBullet.GetComponent<DanmakuCmp>().Play(1);
					homingBullet.GetComponent<HideBullet>().Hide();
				}, true, 1f, true).Then(delegate(bool finished)
				{
					if (!finished)
					{
						return;
					}
					this.Idle(true);
					this.StartCoroutine(CoroutineExtensions.YieldDelay(this, 2.5f, delegate
					{
						promise.Resolve();
					}));
				});
			});
		});
		return promise;
	}

	/// <summary>
	/// Walks back to homePosition; within 0.1 units counts as already home. Duration is distance /
	/// speed, so 6 units takes 0.5 s at 12, and Move normalizes the direction so the vector's
	/// length does not change speed.
	/// </summary>
	public IPromise2 Ability4()
	{
		Promise promise = new Promise();
		UnitController target = Boss.PlayerUnit;
		if (target)
		{
			Vector2 toTarget = (Vector2)(target.transform.position - base.transform.position);
			toTarget.Normalize();
			SpineModel.Flip(toTarget);
		}
		Vector3 position = base.transform.position;
		Vector2 toHome = homePosition - position;
		if (toHome.magnitude <= 0.1f)
		{
			this.PlayIdleOrDie();
			promise.Resolve();
		}
		else
		{
			float duration = toHome.magnitude / MovementSpeed;
			Move(duration, toHome, 1f, true).Then(delegate()
			{
				this.transform.position = homePosition;
				this.PlayIdleOrDie();
				promise.Resolve();
			});
		}
		return promise;
	}

	/// <summary>
	/// Each frame picks a standing point AttackRange beyond the left or right edge of the player's
	/// bounds, preferring the nearer one that lies inside the room. It stops once within 0.3 on
	/// both axes, or when neither point is inside. Returning true ends the wait and resolves the
	/// promise.
	/// </summary>
	private IPromise2 Chase()
	{
		Promise promise = new Promise();
		bool playMoveAnim = true;
		Rect roomRect = master.MoveSpace;
		roomRect.position += (Vector2)master.transform.position;
		ConditionDelegate chaseStep = delegate
		{
			UnitController target = this.Boss.PlayerUnit;
			if (!target)
			{
				return true;
			}
			Rect bounds = GeometryUtil.ToRect(target.GetComponent<ModelCmp>().RootBounds);
			Vector2 leftPoint = bounds.center;
			leftPoint.x -= bounds.width / 2f + this.AttackRange;
			Vector2 rightPoint = bounds.center;
			rightPoint.x += bounds.width / 2f + this.AttackRange;
			Vector2 toLeft = leftPoint - (Vector2)this.transform.position;
			Vector2 toRight = rightPoint - (Vector2)this.transform.position;
			float leftSqr = toLeft.sqrMagnitude;
			float rightSqr = toRight.sqrMagnitude;
			bool leftInside = roomRect.Contains(leftPoint);
			bool rightInside = roomRect.Contains(rightPoint);
			Vector2 offset;
			// Guard at x 0, player bounds centred at x 10 with width 2, AttackRange 6: the left
			// point is x 3 and the right is x 17, so left wins if it is inside the room.
			if (leftSqr < rightSqr && leftInside)
			{
				offset = toLeft;
			}
			else if (leftSqr >= rightSqr && rightInside)
			{
				offset = toRight;
			}
			else if (leftInside)
			{
				offset = toLeft;
			}
			else if (rightInside)
			{
				offset = toRight;
			}
			else
			{
				this.Idle(true);
				return true;
			}
			if (Mathf.Abs(offset.x) < 0.3f && Mathf.Abs(offset.y) < 0.3f)
			{
				this.Idle(true);
				return true;
			}
			this.Move(offset, 1f, playMoveAnim);
			return false;
		};
		chaseStep();
		// Only the first step starts the move loop animation; later steps just update velocity
		// without restarting it.
		playMoveAnim = false;
		StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, chaseStep, delegate
		{
			promise.Resolve();
		}));
		return promise;
	}

	/// <summary>
	/// Sets velocity with no timer; it persists until Idle or another Move.
	/// </summary>
	public void Move(Vector2 direction, float speedScale = 1f, bool playMoveAnim = false)
	{
		SpineModel.Flip(direction);
		if (playMoveAnim)
		{
			SpineModel.PlayAnimation("move", true, true);
		}
		body.velocity = direction.normalized * MovementSpeed * speedScale;
	}

	/// <summary>
	/// Velocity is normalized direction × MovementSpeed × speedScale. After `duration` it calls
	/// Idle, which zeroes velocity and plays idle3 only when the move animation was played.
	/// </summary>
	public IPromise2 Move(float duration, Vector2 direction, float speedScale = 1f, bool playMoveAnim = false)
	{
		Promise promise = new Promise();
		SpineModel.Flip(direction);
		if (playMoveAnim)
		{
			SpineModel.PlayAnimation("move", true, true);
		}
		body.velocity = direction.normalized * MovementSpeed * speedScale;
		if (moveCoroutine != null)
		{
			StopCoroutine(moveCoroutine);
		}
		StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, delegate
		{
			this.Idle(playMoveAnim);
			promise.Resolve();
		}));
		return promise;
	}

	/// <summary>
	/// Stops the body; idle3 loops when requested.
	/// </summary>
	public void Idle(bool playIdleAnim = true)
	{
		if (moveCoroutine != null)
		{
			StopCoroutine(moveCoroutine);
		}
		if (playIdleAnim)
		{
			SpineModel.PlayAnimation("idle3", true, true);
		}
		body.velocity = Vector2.zero;
	}

	/// <summary>
	/// Plays idle2 once, then settles into idle or die and refreshes this organ's boss bar slot.
	/// </summary>
	public IPromise2 Wakeup()
	{
		Promise promise = new Promise();
		SpineModel.PlayAnimation("idle2", false, true).Then(delegate(bool completed)
		{
			this.PlayIdleOrDie();
			if (BossMessageUI.Instance)
			{
				BossMessageUI.Instance.SetBossMessage(this.HurtCmp.HealthComponent.UnitData, false, (!this.isLeft) ? 2 : 1);
			}
			promise.Resolve();
		});
		return promise;
	}

	/// <summary>
	/// Loops idle3 when the unit data is inactive, and otherwise plays die once.
	/// </summary>
	private void PlayIdleOrDie()
	{
		if (!Unit.Controller.Data.IsActive)
		{
			SpineModel.PlayAnimation("idle3", true, true);
		}
		else
		{
			SpineModel.PlayAnimation("die", false, true);
			UnityEngine.Debug.LogWarning("die idle3");
		}
	}

	/// <summary>
	/// Kills tweens keyed by this instance ID and stops all coroutines, so pending delayed
	/// callbacks on this component never run. It also halts patterns and movement and turns off hit
	/// detection.
	/// </summary>
	protected override void OnOrganDeath(Unit2 unit)
	{
		DOTween.Kill(base.GetInstanceID(), false);
		StopAllCoroutines();
		danmakuCmp.StopAll();
		body.velocity = Vector2.zero;
		SetCanBeAttack(false);
	}

	/// <summary>
	/// Toggles the Model/Body collider only when the value changes; canBeAttacked starts true.
	/// </summary>
	public void SetCanBeAttack(bool value)
	{
		if (canBeAttacked != value)
		{
			base.transform.Find("Model").Find("Body").GetComponent<Collider2D>().enabled = value;
			canBeAttacked = value;
		}
	}

	/// <summary>
	/// In phase 3 the hit is given back to this organ's health, truncated to int (5.7 restores 5),
	/// and the untruncated 5.7 is taken from the master via DecreaseThreeBlood. CheckPhase runs
	/// after every hit.
	/// </summary>
	public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
	{
		if (BossMessageUI.Instance)
		{
			BossMessageUI.Instance.SetBossMessage(HurtCmp.HealthComponent.UnitData, false, (!isLeft) ? 2 : 1);
		}
		if (master.phase == 3)
		{
			HurtCmp.HealthComponent.UnitData.Current += (int)damage.Total;
			master.DecreaseThreeBlood(damage.Total);
		}
		master.CheckPhase();
	}

	/// <summary>
	/// Mirrors invincibility with the shield component's visuals.
	/// </summary>
	public override void Invincible(bool enabled)
	{
		base.Invincible(enabled);
		if (enabled)
		{
			shieldCmp.EnableShield();
		}
		else
		{
			shieldCmp.DisableShield();
		}
	}

	/// <summary>
	/// Base speed in units per second for both Move overloads, scaled by speedScale.
	/// </summary>
	public float MovementSpeed = 12f;

	/// <summary>
	/// Horizontal gap Chase keeps from the edge of the player's bounds.
	/// </summary>
	public float AttackRange = 6f;

	private readonly Vector3 effectOffset = new Vector3(0f, 0f, 50f);

	private bool canBeAttacked = true;
}
}

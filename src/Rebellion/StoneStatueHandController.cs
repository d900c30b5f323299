/*
 * Drives one hand of a stone statue boss. Each public AbilityN method builds a timed attack from
 * DOTween moves, Spine animations and coroutine delays, and returns a promise for its caller to
 * chain on. Every hand tween is tagged with GetInstanceID(), so OnOrganDeath can kill them in one
 * call and then stop the coroutines. Attacks share the ContactDamage2 component on the unit's
 * data: they set its Value to 4 during a sweep or slam and back to 0 once it lands. Damage to the
 * hand is charged to the owning StoneStatueController's health pool, which also drives phase
 * changes. Start must run before any ability, because it caches the colliders, shadow, smoke and
 * origin position that the attacks use.
 */
using Algorithms;
using DG.Tweening;
using Rebellion.Abilities;
using Rebellion.Danmaku;
using Promises;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
	[RequireComponent(typeof(ModelSpineCmp))]
	[RequireComponent(typeof(AbilityCmp))]
	[RequireComponent(typeof(InputCmp))]
	public class StoneStatueHandController : BossOrganController
	{
		/// <summary>
		/// Selects mirrored geometry: which edge a sweep starts from, where MoveToProtectBody
		/// places the hand, and which death animation plays.
		/// </summary>
		public HandSide HandType;

		/// <summary>
		/// Copied from the child "Collider" box in Start. Together with m_MoveRange it defines
		/// HitBox, and m_MoveRange.y also sets slam drop distances.
		/// </summary>
		Vector3 m_Offset;
		Vector3 m_MoveRange;
		/// <summary>
		/// World position captured in Start. MoveToOriginPosition and the last leg of each sweep
		/// return here.
		/// </summary>
		Vector2 m_OriginPosition;
		BoxCollider2D m_Collider;
		BoxCollider2D m_BaseCollider;
		AnimationController m_AnimationController;
		StoneBreakAttack m_StoneBreakAttack;
		StoneStatueController m_MOwner;
		AbilityCmp m_AbilityCmp;
		InputCmp m_InputCmp;

		Transform m_Shadow;
		DanmakuCmp m_DanmakuCmp;

		/// <summary>
		/// Smoke child. It is shown only while contact damage is raised during sweeps and slams.
		/// </summary>
		GameObject smokeFx;

		/// <summary>
		/// World-space rect of the child collider box. Example: position (2,1), offset (0,0.5) and
		/// size (2,1) give min (2,1.5)-(1,0.5) = (1,1), which is a 2 by 1 rect starting there.
		/// </summary>
		public Rect HitBox
		{
			get
			{
				Vector3 min = transform.position + m_Offset - m_MoveRange / 2;
				return new Rect(min.x, min.y, m_MoveRange.x, m_MoveRange.y);
			}
		}

		/// <summary>
		/// The same point as HitBox's center. The z component is dropped by the Vector2 conversion.
		/// </summary>
		public Vector2 WorldCenter
		{
			get
			{
				return transform.position + m_Offset;
			}
		}

		public Vector2 OriginPosition
		{
			get
			{
				return m_OriginPosition;
			}
			private set
			{
				m_OriginPosition = value;
			}
		}

		/// <summary>
		/// The setter uses an as cast, so assigning any controller that is not a
		/// StoneStatueController stores null.
		/// </summary>
		public override BossController Boss
		{
			get
			{   
				return m_MOwner;
			}
			set
			{
				m_MOwner = value as StoneStatueController;
			}
		}

		/// <summary>
		/// Reports the owner's health rather than this hand's HealthCmp.
		/// </summary>
		public override Health2 Stats
		{
			get
			{
				return m_MOwner.Stats;
			}
		}

		/// <summary>
		/// Seven, which is the number of methods named Ability0 through Ability6 in this class.
		/// </summary>
		public override int AbilityCount()
		{
            return 7;
		}

		/// <summary>
		/// base.Start runs first. The children "Collider", "Shadow" and "smoke" must exist:
		/// transform.Find returns null otherwise, and the member access that follows throws.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			m_Collider = transform.Find("Collider").GetComponent<BoxCollider2D>();
			m_BaseCollider = GetComponent<BoxCollider2D>();
			m_Offset = m_Collider.offset;
			m_MoveRange = m_Collider.size;
			OriginPosition = transform.position;

			m_AnimationController = GetComponentInChildren<AnimationController>();

			DamageSource = new DamageInfo(3.0f, 0.0f, false, DamageKind.Normal, true);

			m_AbilityCmp = GetComponent<AbilityCmp>();
			m_InputCmp = GetComponent<InputCmp>();

			m_Shadow = transform.Find("Shadow");
			m_DanmakuCmp = GetComponent<DanmakuCmp>();

			// The hurt component is pointed at the hand's own HealthCmp. OnTakeDamage checks that
			// component for the hand's death, separately from the owner's pool.
			HurtCmp.HealthComponent = GetComponent<HealthCmp>();

			smokeFx = transform.Find("smoke").gameObject;
			// Hidden until an attack turns it on.
			smokeFx.SetActive(false);
		}

        /// <summary>
        /// Sweep attack. The hand moves to the near edge of its move space at roughly the player's
        /// height, charges with an InCubic ease across to a point one full width past the far edge,
        /// then returns to OriginPosition.
        /// </summary>
        public IPromise2 Ability0()
		{
			Promise promise = new Promise();

			// When this flag is set, every ability here except Ability1_ resolves at once without
			// acting. Several later callbacks recheck the flag before playing animations.
			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
			// Zeroed so that the approach leg deals no contact damage.
			contactDamage.Value = 0;

			// x is replaced below. If there is no player, y stays at the hand's current height.
			Vector2 start_position = new Vector2(0, transform.position.y);

			if (Boss.PlayerUnit != null)
			{
                start_position.y = Boss.PlayerUnit.transform.position.y;
                // This is the int overload of Random.Range, whose maximum is exclusive, so the
                // offset is a whole number from -3 to 2.
                start_position.y += UnityEngine.Random.Range(-3,3);
			}
				
			Vector2 end_position = start_position;

			Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
			// Example: a Left hand with a move space spanning x 0..4 starts at 0.5 and ends at
			// 4+4-0.5 = 7.5. A Right hand with a space spanning 4..8 starts at 7.5 and ends at
			// 4-4+0.5 = 0.5.
			if (HandType == HandSide.Left)
			{
				start_position.x = moveSpace.min.x + 0.5f;
				end_position.x = moveSpace.max.x + moveSpace.width - 0.5f;
			}
			else
			{
				start_position.x = moveSpace.max.x - 0.5f;
				end_position.x = moveSpace.min.x - moveSpace.width + 0.5f;
			}

			float MoveSpeed = 5;
			
			Vector2 originPosition = transform.position;

            // The animation runs alongside the tweens. Its Done callback ignores the result and
            // plays the sound 0.6 s later in every case.
            SpineModel.PlayAnimation("attack6", false, true).Done((result) =>
			{
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.6f, () =>
				{
					Singleton<SoundManager>.Instance.PlayThrottled(55014, transform.position, false);
				}));
			});
			float time1 = Vector2.Distance(originPosition, start_position) / MoveSpeed;
			// The charge time is the distance divided by 5, minus 1, clamped to between 1 and 2 s.
			// Example: a distance of 7 gives 1.4-1 = 0.4, clamped up to 1 s; a distance of 20
			// gives 3, clamped down to 2 s.
			float time2 = Mathf.Clamp(Vector2.Distance(start_position, end_position) / MoveSpeed - 1.0f, 1.0f, 2.0f);
			var tempMove = transform.DOMove(start_position, time1).SetId(GetInstanceID());

			var move1 = transform.DOMove(end_position, time2).SetEase(Ease.InCubic).SetId(GetInstanceID());
			var move2 = transform.DOMove(OriginPosition, Vector2.Distance(end_position, OriginPosition) / MoveSpeed).SetId(GetInstanceID());

			Sequence sequence = DOTween.Sequence().SetId(GetInstanceID());

			sequence.Append(tempMove);
			// The charge begins: smoke and contact damage come on only for the move1 leg.
			sequence.AppendCallback(() =>
			{
				smokeFx.SetActive(true);
				contactDamage.Value = 4;
			});
			sequence.Append(move1);
			// The charge ends and damage goes back to 0 before the return leg.
			sequence.AppendCallback(() =>
			{
				smokeFx.SetActive(false);
				contactDamage.Value = 0;
				if (!Unit.Controller.Data.IsActive)
				{
					Singleton<SoundManager>.Instance.PlayThrottled(55010, transform.position, false);
					SpineModel.PlayAnimation("attack7", false, true);
				}
			});
			sequence.Append(move2);
            sequence.OnStart(() => {});
            // Resolves only when the whole sequence completes, after the hand is back at
            // OriginPosition.
            sequence.OnComplete(() =>
			{
				promise.Resolve();
				UpHandIdle();
			});
			sequence.Play();
			return promise;
		}

		/// <summary>
		/// Aim-and-slam attack. InitMove(false) tracks the player horizontally. After attack2 and a
		/// 1 s wait, the hand drops in 0.2 s with damage on, fires pattern 1 upward on landing,
		/// rises back to its pre-drop height after 0.5 s, and then returns to the origin.
		/// </summary>
		public IPromise2 Ability2()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

            // Puts the shadow back under the hand, clearing any offset left by the attacks that
            // move it.
            m_Shadow.localPosition = Vector3.zero;

			InitMove(false).Done(() =>
			{
				Singleton<SoundManager>.Instance.PlayThrottled(55007, transform.position, false);
				SpineModel.PlayAnimation("attack2", false, true).Done((result) =>
				{
					// When the animation reports false, no further step runs, and this method does
					// not resolve the promise.
					if (!result)
						return;
					StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () =>
					{
						Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
						float _originY = transform.position.y;
						float targetY = moveSpace.min.y;
						smokeFx.SetActive(true);
						ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
						contactDamage.Value = 4;
						// The drop goes m_MoveRange.y below the bottom of the move space. Example:
						// a bottom of 0 and a height of 2 send the hand to y = -2.
						Tweener fall = transform.DOMoveY(targetY - m_MoveRange.y, 0.2f).SetEase(Ease.Linear).SetId(GetInstanceID());
						Singleton<SoundManager>.Instance.PlayThrottled(55008, transform.position, false);
						fall.OnComplete(() =>
						{
							Singleton<SoundManager>.Instance.PlayThrottled(55010, transform.position, false);
							smokeFx.SetActive(false);
							contactDamage.Value = 0;
							CameraController.Instance.Shake(0.5f, 0.01f, 5, 0.15f, CameraController.ShakeType.Displace);
							float delay = 0.5f;
							Vector2 dir = Vector2.up;
							// Pattern slot 1 is aimed up before it is played.
							m_DanmakuCmp.SetDirect(1, dir);
							m_DanmakuCmp.Play(1);
							StartCoroutine(CoroutineExtensions.YieldDelay(this, delay, () =>
							{
								UpHandIdle();
								transform.DOMoveY(_originY, 1).SetId(GetInstanceID()).OnComplete(() =>
								{
									MoveToOriginPosition().Done(() =>
									{
										promise.Resolve();
									});
								});
							}));
						});
					}));
				});
			});
			return promise;
		}

		//收下来
		private void UpHandIdle()
		{
			// Does nothing while the flag is set, so the idle animation does not replace whatever
			// plays then.
			if (Unit.Controller.Data.IsActive)
			{
				return;
			}
            SpineModel.PlayAnimation("idle", true, true);
		}

		/// <summary>
		/// Lets the hand home in horizontally on the player for up to 2.0 s, stepping 5 units per
		/// second. It stops once the player's x is within half a HitBox width of the aim point, or
		/// once any organ raises TargetHit. The promise resolves either way.
		/// </summary>
		private IPromise2 InitMove(bool stayInMoveSpace = true)
		{
			Debug.Log("瞄准目标！");

			Promise promise = new Promise();

			bool aim_up = false; // 瞄准中

			bool aimed = false;	// 是否瞄准成功

            // Any TargetHit raised through the boss also ends this hand's aiming, including the
            // event this method raises itself on success.
            Boss.CustomEvent += (o, id) =>
            {
                if (id == BossEventType.TargetHit)
                {
                    aim_up = true;
                }
            };

			// The first lambda is the condition. Each call also moves the hand by one step, and it
			// uses Time.deltaTime. The second lambda runs when the wait ends.
			StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, 2.0f, () =>
			{
				var target = Boss.PlayerUnit;

				// 未找到目标
				if (!target)
					return aim_up;

				// 目标仍在安全范围
				bool in_range = true;
				Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
				// With stayInMoveSpace set, the hand chases only while the player is inside its move
				// space, and it is kept inside that space. With stayInMoveSpace clear, it chases
				// anywhere and aims from its pivot instead of the HitBox center.
				if (stayInMoveSpace)
				{
					in_range = moveSpace.Contains(target.transform.position);
				}

				if (in_range)
				{
					Rect range = HitBox;

					// With a HitBox 2 wide, the hand counts as aimed when the player is less than
					// 1 unit from the HitBox center, or from the pivot when stayInMoveSpace is
					// clear.
					float vec = target.transform.position.x - range.center.x;
					if (!stayInMoveSpace)
						vec = target.transform.position.x - transform.position.x;

					// 目标已经被瞄准
					if (Mathf.Abs(vec) < range.size.x / 2)
					{
						aim_up = true;
						aimed = true;
					}
					else
					{
						float MoveSpeed = 5;
						Vector3 shadowPosition = transform.position;
						// A signed step of 5*deltaTime, which is about 0.083 units per frame at 60
						// fps.
						float sign = vec > 0 ? (MoveSpeed * Time.deltaTime) : (-MoveSpeed * Time.deltaTime);
						if (stayInMoveSpace)
						{
							// Shortens the step so the HitBox edge stops exactly at the move space
							// edge. Example: min.x 0.05 with step -0.083 gives minX -0.033 against
							// a bound of 0, so the step becomes -0.05.
							float minX = range.min.x + sign;
							float maxX = range.max.x + sign;
							if (minX < moveSpace.min.x)
							{
								sign += moveSpace.min.x - minX;
							}
							else if (maxX > moveSpace.max.x)
							{
								sign += moveSpace.max.x - maxX;
							}
						}

						shadowPosition.x += sign;
						transform.position = shadowPosition;
					}
				}

				return aim_up;
			}, () =>
			{
                // Resolves on success and on timeout alike. TargetHit is raised only when this
                // hand lined itself up, which also stops the other listeners.
                promise.Resolve();
				if (aimed)
				{
					Boss.CustomEvent.Invoke(this, BossEventType.TargetHit);
				}
			}));
			return promise;
		}

		/// <summary>
		/// Claw attack over three random points. At each point the hand rises 3 units, flies there
		/// at 6 units per second, plays the claw animation and slams 3 units down. It then pauses
		/// 0.4 s, and after the last point it returns to OriginPosition.
		/// </summary>
		public IPromise2 Ability1()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			Rect moveSpace = m_MOwner.GetMoveSpace();
			SpineModel.PlayAnimation("attack3", false, true).Done((result) =>
			{
				if (!result)
					return;

				float height = 3f;
				List<Vector3> positions = new List<Vector3>();
				for (int i = 0; i < 3; i++)
				{
					// The boss position is added to each point, so the rect from GetMoveSpace is
					// treated as relative to the boss. y starts 2 units above the bottom of the
					// rect.
					Vector3 pos = Boss.transform.position + new Vector3(UnityEngine.Random.Range(moveSpace.min.x, moveSpace.max.x), UnityEngine.Random.Range(moveSpace.min.y + 2f, moveSpace.max.y), 0f);
					positions.Add(pos);
				}
				float MoveSpeed = 6f;

				TweenCallback playClaw = () =>
				{
					SpineModel.PlayAnimationWithEvent("attack5", () =>
					{
						Singleton<SoundManager>.Instance.PlayThrottled(55011, transform.position, false);
					}, true, 1f, true);
				};

				Sequence sequence = DOTween.Sequence().SetId(GetInstanceID());
				// Each StartShadow lifts the hand and each EndShadow drops it 3 units below its
				// point. The next StartShadow lifts it back to the point's height before the next
				// flight.
				sequence.Append(StartShadow(transform.position.y + height));
				sequence.Append(transform.DOMove(positions[0], Vector2.Distance(positions[0], transform.position) / MoveSpeed).SetId(GetInstanceID()));
				sequence.AppendCallback(playClaw);
				sequence.Append(EndShadow(positions[0].y - height));
				sequence.AppendInterval(0.4f);
				sequence.Append(StartShadow(positions[0].y));
				sequence.Append(transform.DOMove(positions[1], Vector2.Distance(positions[1], positions[0]) / MoveSpeed).SetId(GetInstanceID()));
				sequence.AppendCallback(playClaw);
				sequence.Append(EndShadow(positions[1].y - height));
				sequence.AppendInterval(0.4f);
				sequence.Append(StartShadow(positions[1].y));
				sequence.Append(transform.DOMove(positions[2], Vector2.Distance(positions[2], positions[1]) / MoveSpeed).SetId(GetInstanceID()));
				sequence.AppendCallback(playClaw);
				sequence.Append(EndShadow(positions[2].y - height));
				sequence.AppendInterval(0.4f);
				sequence.Append(transform.DOMove(OriginPosition, Vector2.Distance(positions[2], OriginPosition) / MoveSpeed).SetId(GetInstanceID()));
				sequence.OnComplete(() =>
				{
					UpHandIdle();
					promise.Resolve();
				});
				sequence.Play();
				// While the flag is set the sequence is killed. Kill does not complete the
				// sequence, so OnComplete, and with it UpHandIdle and the resolve, is skipped.
				sequence.OnUpdate(() =>
				{
					if (Unit.Controller.Data.IsActive)
						sequence.Kill();
				});
			});
			return promise;
		}

		/// <summary>
		/// Raises the hand to targetY in 0.5 s. Each update moves the shadow down in proportion to
		/// elapsed time, capped at -3 local. Example: after 0.25 s the shadow is at -1.5.
		/// </summary>
		private Tweener StartShadow(float targetY)
		{
			float shadowHeight = 3f;
			float shadowTime = 0.5f;

			Tweener shadowTweener = transform.DOMoveY(targetY, shadowTime, false).SetId(GetInstanceID());
			float shadowValue = 0;
			shadowTweener.OnUpdate(() =>
			{
				shadowValue += Time.deltaTime;
				float time = shadowValue / shadowTime;
				if (time > 1)
					time = 1;
				m_Shadow.localPosition = new Vector3(0, -shadowHeight * time, 0);
			});

			return shadowTweener;
		}

		private Tweener EndShadow(float targetY)
		{
			// Contact damage is raised when the drop starts. The OnComplete below sets it back
			// to 0 when the drop lands.
			ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
			float shadowHeight = 3f;
			float shadowTime = 0.2f;

			// The 0.3 s delay happens before the 0.2 s drop. On landing, danmaku pattern 0 fires
			// downward and the camera shakes.
			Tweener shadowTweener = transform.DOMoveY(targetY, shadowTime, false).SetId(GetInstanceID()).SetDelay(0.3f).OnStart(() =>
				{
					contactDamage.Value = 4;
				}).OnComplete(() =>
				{
					m_DanmakuCmp.SetDirect(0, Vector2.down);
					m_DanmakuCmp.Play(0);
					contactDamage.Value = 0;
					CameraController.Instance.Shake(1.5f, 0.8f, 10, 1f, CameraController.ShakeType.Rotation);
				});
			// Runs the shadow from -3 back to 0 local as the accumulated time approaches 0.2 s,
			// clamped at 1.
			float shadowValue = 0;
			shadowTweener.OnUpdate(() =>
			{
				shadowValue += Time.deltaTime;
				float time = shadowValue / shadowTime;
				if (time > 1)
					time = 1;
				m_Shadow.localPosition = new Vector3(0, -shadowHeight * (1 - time), 0);
			});
			
			return shadowTweener;
		}

		public void StopAllDanmaku()
		{
			// Stops every pattern on the danmaku component, including ones that keep running after
			// an ability has resolved.
			m_DanmakuCmp.StopAll();
		}

		/// <summary>
		/// Single star-fall attack. The volley fires on the animation's event, and the promise
		/// resolves 1.5 s after that event. The animation's own end only returns the hand to idle.
		/// </summary>
		public IPromise2 Ability3()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			SpineModel.PlayAnimationWithEvent("attack", () =>
			{
				CameraController.Instance.Shake(1.5f, 0.8f, 10, 2, CameraController.ShakeType.Rotation);
				BossStarFall();
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.5f, () =>
				{
					promise.Resolve();
				}));
			}, true, 1f, true)
				.Done((result) =>
			{
				if (!result)
					return;
				UpHandIdle();
            });

			return promise;
		}

        /// <summary>
        /// A triple star fall fired at 0, 1 and 2 s after the animation event, resolving at 3 s.
        /// Unlike the numbered abilities, it has no early exit on the flag.
        /// </summary>
        public IPromise2 Ability1_()
        {
            Promise promise = new Promise();

            SpineModel.PlayAnimationWithEvent("attack", () =>
            {
                CameraController.Instance.Shake(1.5f, 0.8f, 10, 2, CameraController.ShakeType.Rotation);
                BossStarFall();
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.0f, () =>
                {
                    BossStarFall();
                }));
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 2.0f, () =>
                {
                    BossStarFall();
                }));
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 3.0f, () =>
                {
                    promise.Resolve();
                }));
            }, true, 1f, true).Done((result) =>
            {
                if (!result)
                    return;
                UpHandIdle();
            });

            return promise;
        }

        /// <summary>
        /// Casts "boom_ability" at the hand and drops one stone on the player's grid cell at once.
        /// Ten more follow every 0.5 s, scattered within 5 units of that cell, or of the room
        /// center when there is no player.
        /// </summary>
        private void BossStarFall()
        {
            Singleton<SoundManager>.Instance.PlayThrottled(55011, transform.position, false);

            Ability3 boomAbility = m_AbilityCmp.GetAbilityByName("boom_ability");
            m_InputCmp.CastAbilityOnPosition(boomAbility, transform.position);

            MapSystem mapSystem = MapSystem.Instance2;
            CellGrid layout = mapSystem.Layout;
            Vector3 targetPos = mapSystem.Maps.CurrentRoom.WorldBounds.center;
            float range = 5;

            UnitController target = Boss.PlayerUnit;

            if (target)
            {
                // The position is snapped to the grid by converting it to a cell and back, so the
                // first stone lands on a cell's world point.
                Point2D targetGrid = layout.ToCell(target.transform.position);
                Vector3 targetMapPos = layout.ToWorld(targetGrid);
                targetMapPos.z = -30;
                targetPos = targetMapPos;

                UnitController stone = UnitSpawnMgr.Instance.SpawnUnit(UnitCmp.Controller.Data, 0, "item/BossStoneFall", targetMapPos, false, true, true);
                stone.transform.parent = mapSystem.MapParent.transform;
                stone.transform.position = targetMapPos;
            }

            layout.ToCellRegion(mapSystem.Maps.CurrentRoom.WorldBounds);
			for (int i = 0; i < 10; i++)
			{
				// The delays are 0.5, 1.0, up to 5.0 s for the ten stones.
				float delayT = 0.5f * (i + 1);

				float x = UnityEngine.Random.Range(-range, range);
				float y = UnityEngine.Random.Range(-range, range);
				Vector3 pos = targetPos;
                pos.x += x;
				pos.y += y;

                // Keeps each stone inside the room bounds. Example: room x 0..10, target x 9 and
                // offset +3 give 12, which is clamped to 10.
                if (pos.x < mapSystem.Maps.CurrentRoom.WorldBounds.min.x)
                    pos.x = mapSystem.Maps.CurrentRoom.WorldBounds.min.x;
                if (pos.x > mapSystem.Maps.CurrentRoom.WorldBounds.max.x)
                    pos.x = mapSystem.Maps.CurrentRoom.WorldBounds.max.x;
                if (pos.y < mapSystem.Maps.CurrentRoom.WorldBounds.min.y)
                    pos.y = mapSystem.Maps.CurrentRoom.WorldBounds.min.y;
                if (pos.y > mapSystem.Maps.CurrentRoom.WorldBounds.max.y)
                    pos.y = mapSystem.Maps.CurrentRoom.WorldBounds.max.y;

                // pos is declared inside the loop, so each delayed closure spawns at its own
                // point.
                StartCoroutine(CoroutineExtensions.YieldDelay(this, delayT, () => 
                {
                    UnitController temp = UnitSpawnMgr.Instance.SpawnUnit(UnitCmp.Controller.Data, 0, "item/BossStoneFall", pos, false, true, true);
                    temp.transform.parent = mapSystem.MapParent.transform;
                    temp.transform.position = pos;

                    StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () => 
					{
                        Singleton<SoundManager>.Instance.PlayThrottled(55012, transform.position, false);
					}));
                }));
			}
		}

		/// <summary>
		/// A variant of the sweep in Ability0 with linear easing. It starts danmaku pattern 2 at
		/// the start of the charge and resolves from an appended callback. It is killed on any
		/// update while the flag is set.
		/// </summary>
		public IPromise2 Ability4()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
			contactDamage.Value = 0;

			Vector2 start_position = new Vector2(0, transform.position.y);

			if (Boss.PlayerUnit != null)
			{
				start_position.y = Boss.PlayerUnit.transform.position.y;
				start_position.y += UnityEngine.Random.Range(-3,3);
			}

			Vector2 end_position = start_position;

			Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
			if (HandType == HandSide.Left)
			{
				start_position.x = moveSpace.min.x + 0.5f;
				end_position.x = moveSpace.max.x + moveSpace.width - 0.5f;
			}
			else
			{
				start_position.x = moveSpace.max.x - 0.5f;
				end_position.x = moveSpace.min.x - moveSpace.width + 0.5f;
			}

			float MoveSpeed = 5;

			Vector2 originPosition = transform.position;

			SpineModel.PlayAnimation("attack6", false, true).Done((result) =>
			{
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.6f, () =>
				{
					Singleton<SoundManager>.Instance.PlayThrottled(55014, transform.position, false);
				}));
			});
			float time1 = Vector2.Distance(originPosition, start_position) / MoveSpeed;
			float time2 = Mathf.Clamp(Vector2.Distance(start_position, end_position) / MoveSpeed - 1.0f, 1.0f, 2.0f);
			var tempMove = transform.DOMove(start_position, time1).SetId(GetInstanceID());

			var move1 = transform.DOMove(end_position, time2).SetEase(Ease.Linear).SetId(GetInstanceID());
			var move2 = transform.DOMove(OriginPosition, Vector2.Distance(end_position, OriginPosition) / MoveSpeed).SetId(GetInstanceID());

			Sequence sequence = DOTween.Sequence().SetId(GetInstanceID());

			sequence.Append(tempMove);
			sequence.AppendCallback(() =>
			{
				m_DanmakuCmp.Play(2);
				smokeFx.SetActive(true);
				contactDamage.Value = 4;
			});
			sequence.Append(move1);
			sequence.AppendCallback(() =>
			{
				smokeFx.SetActive(false);
				contactDamage.Value = 0;
				if (!Unit.Controller.Data.IsActive)
				{
					Singleton<SoundManager>.Instance.PlayThrottled(55010, transform.position, false);
					SpineModel.PlayAnimation("attack7", false, true);
				}
			});
			sequence.Append(move2);
			sequence.OnStart(() => {});
			sequence.AppendCallback(() =>
			{
				promise.Resolve();
				UpHandIdle();
			});
			sequence.Play();
			sequence.OnUpdate(() =>
				{
					if (Unit.Controller.Data.IsActive)
						sequence.Kill();
				});
			return promise;
		}

		/// <summary>
		/// Hover-and-stomp attack. The hand rises 3 units over 1.33 s, then chases a point 3 above
		/// the player at 6 units per second for up to 2 s. It then slams, rises and slams again,
		/// and returns to the origin.
		/// </summary>
		public IPromise2 Ability5()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			float height = 3.0f;

			m_Shadow.DOLocalMoveY(-height, 1.33f, false);

			Vector3 hand_target = transform.position;
			hand_target.y += height;
			transform.DOMove(hand_target, 1.33f).SetId(GetInstanceID());

			SpineModel
				.PlayAnimation("attack3", false, true)
				.Done((result) =>
				{
					if (!result)
						return;

					bool success = false;

					StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, 2f, () =>
						{
							bool reached = false;
							var target = Boss.PlayerUnit;

							if (target)
							{
								Vector3 targetPosition = target.transform.position;
								Vector2 targetPos = new Vector2(targetPosition.x, targetPosition.y + height);

								Vector2 self = transform.position;

								float MoveSpeed = 6.0f * Time.deltaTime;

								float distance = Vector2.Distance(targetPos, self);

								// Snaps to the target when one frame's step covers the remaining
								// distance. Example: at 60 fps the step is 0.1, so a remaining
								// distance of 0.05 snaps.
								if (MoveSpeed >= distance)
								{
									if (!success)
									{
										success = true;
										SpineModel.PlayAnimation("attack4", true, true);
										reached = true;
									}

									transform.position = targetPos;
								}
								else
								{
									Vector2 direction = targetPos - self;
									Vector2 forward = direction.normalized * MoveSpeed;
									self += forward;
									transform.position = self;
								}
							}

							return reached;
						}
						, () =>
						{
							// Runs whether the hand reached the player or the 2 s ran out. The two
							// slams chain through PlayRadarFlicker callbacks.
							PlayRadarFlicker(() =>
							{
								m_Shadow.DOLocalMoveY(-height, 0.5f, false);
								Vector3 raised = transform.position;
								raised.y += height;
								transform.DOMove(raised, 0.5f).SetId(GetInstanceID()).OnComplete(() =>
								{
									PlayRadarFlicker(() =>
									{
										// A skipped second slam still resolves here. The first
										// PlayRadarFlicker returns without calling its callback
										// when the flag is set.
										if (Unit.Controller.Data.IsActive)
										{
											promise.Resolve();
											return;
										}
										MoveToOriginPosition().Done(() =>
										{
											UpHandIdle();
											promise.Resolve();
										});
									});
								});
							});
						}));
				});
			return promise;
		}

		/// <summary>
		/// A slam from the current height. The claw animation plays, then after 0.3 s the hand
		/// drops 3 units in 0.2 s with damage 4 while the shadow returns to zero. call runs when
		/// the shadow tween finishes.
		/// </summary>
		private void PlayRadarFlicker(TweenCallback call)
		{
			if (Unit.Controller.Data.IsActive)
			{
				return;
			}

			float height = 3.0f;
			var radarPos = transform.position;
			radarPos.y -= height;

			SpineModel.PlayAnimationWithEvent("attack5", () =>
			{
				Singleton<SoundManager>.Instance.PlayThrottled(55011, transform.position, false);
			}, true, 1f, true);

			StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.3f, () =>
			{
				ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
				contactDamage.Value = 4;

				transform.DOMove(radarPos, 0.2f).SetId(GetInstanceID());
				m_Shadow.DOLocalMove(Vector3.zero, 0.2f, false).OnComplete(() =>
				{
					Vector2 dir = Vector2.down;
					contactDamage.Value = 0;
					// Pattern 0 is fired downward at impact, as in EndShadow.
					m_DanmakuCmp.SetDirect(0, dir);
					m_DanmakuCmp.Play(0);
					CameraController.Instance.Shake(1.5f, 0.8f, 10, 1f, CameraController.ShakeType.Rotation);
					if (call != null)
					{
						call();
					}
				});
			}));
		}

		/// <summary>
		/// The same slam as Ability2 but with no 1 s wait and no shadow reset. Pattern 3 starts as
		/// the drop begins.
		/// </summary>
		public IPromise2 Ability6()
		{
			Promise promise = new Promise();

			if (Unit.Controller.Data.IsActive)
			{
				promise.Resolve();
				return promise;
			}

			InitMove(false).Done(() =>
			{
				Singleton<SoundManager>.Instance.PlayThrottled(55007, transform.position, false);
				SpineModel.PlayAnimation("attack2", false, true).Done((result) =>
				{
					if (!result)
						return;
					Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
					float _originY = transform.position.y;
					float targetY = moveSpace.min.y;
					m_DanmakuCmp.Play(3);
					ContactDamage2 contactDamage = Unit.Controller.Data.FindComponent<ContactDamage2>();
					contactDamage.Value = 4;
					smokeFx.SetActive(true);
					// The drop target is m_MoveRange.y + 1.5 above the bottom of the move space.
					// Example: a bottom of 0 and a height of 2 stop the hand at y = 3.5.
					Tweener fall = transform.DOMoveY(targetY + m_MoveRange.y + 1.5f, 0.2f).SetEase(Ease.Linear).SetId(GetInstanceID());
					Singleton<SoundManager>.Instance.PlayThrottled(55008, transform.position, false);
					fall.OnComplete(() =>
					{
						Singleton<SoundManager>.Instance.PlayThrottled(55010, transform.position, false);
						contactDamage.Value = 0;
						smokeFx.SetActive(false);
						CameraController.Instance.Shake(0.5f, 0.01f, 5, 0.15f, CameraController.ShakeType.Displace);
						float delay = 0.5f;
						Vector2 dir = Vector2.up;
						m_DanmakuCmp.SetDirect(1, dir);
						m_DanmakuCmp.Play(1);
						StartCoroutine(CoroutineExtensions.YieldDelay(this, delay, () =>
						{
							UpHandIdle();
							transform.DOMoveY(_originY, 1).SetId(GetInstanceID()).OnComplete(() =>
							{
								MoveToOriginPosition().Done(() =>
								{
									promise.Resolve();
								});
							});
						}));
					});
				});
			});
			return promise;
		}

		/// <summary>
		/// Moves the hand in 0.3 s to the top edge of its move space. The Left hand goes to the max
		/// x side and the Right hand to the min x side, inset by half the collider width.
		/// </summary>
		public IPromise2 MoveToProtectBody()
		{
			Promise promise = new Promise();

			Rect moveSpace = m_MOwner.GetMoveSpaceInWorld(HandType);
			float x;
			if (HandType == HandSide.Left)
			{
				// Example: a space spanning 0..4 with a width of 2 gives x = 4-1 = 3.
				x = moveSpace.max.x - m_MoveRange.x / 2;
			}
			else
			{
				x = moveSpace.min.x + m_MoveRange.x / 2;
			}
			float y = moveSpace.yMax;
			transform.DOMove(new Vector3(x, y, 0f), 0.3f).SetId(GetInstanceID()).OnComplete(() =>
				{
					promise.Resolve();
				});
			return promise;
		}

		public IPromise2 MoveToOriginPosition()
		{
			Promise promise = new Promise();

			float MoveSpeed = 5;
			// Duration is distance over 5, so the speed is constant. A hand already at the origin
			// gets a zero-length tween.
			float time = Vector2.Distance(transform.position, OriginPosition) / MoveSpeed;
			transform.DOMove(OriginPosition, time).SetId(GetInstanceID()).OnComplete(() =>
				{
					promise.Resolve();
				});
			return promise;
		}

		/// <summary>
		/// 受到伤害
		/// </summary>
		public override void OnTakeDamage(Unit2 source, DamageInfo damage)
		{
			Health2 attr = m_MOwner.Health.UnitData;

			if (damage.Total != 0)
			{
				attr.Current -= (int)damage.Total;

				if (attr.Current <= attr.Max * 0.75f)
				{
					m_MOwner.SetPhase(1);
				}
				if (attr.Current <= attr.Max * 0.25f)
				{
					m_MOwner.SetPhase(2);
				}
			}

			if (BossMessageUI.Instance)
			{
				BossMessageUI.Instance.SetBossMessage(attr, false, 0);
			}

			// The hand dies when its own HealthCmp is empty, and the whole statue dies when the
			// shared pool is empty.
			if (HurtCmp.HealthComponent.UnitData.Current <= 0)
			{
				GetComponent<DeathComponent>().Die(null, null, true);
			}
			if (attr.Current <= 0)
			{
				m_MOwner.GetComponent<DeathComponent>().Die(null, null, true);
			}
		}

		/// <summary>
		///     死亡事件
		/// </summary>
		protected override void OnOrganDeath(Unit2 killer)
		{
			// Kills the tagged tweens without completing them, and stops coroutines so that no
			// pending ability callback runs after death.
			DOTween.Kill(GetInstanceID(), false);

			StopAllCoroutines();

			m_Collider.enabled = false;
			m_BaseCollider.enabled = false;
			transform.Find("Body").GetComponent<Collider2D>().enabled = false;

			int handStatueType = 0;

			if (HandType == HandSide.Left)
			{
				m_AnimationController.PlayAnimation("die2", false, 1f);
				handStatueType = 0;
			} else {
                m_AnimationController.PlayAnimation("die", false, 1f);
				handStatueType = 1;
			}
			m_Shadow.localPosition = Vector3.zero;
			smokeFx.SetActive(false);
			// Reports the death to the parent's StoneStatueController, found through
			// transform.parent rather than m_MOwner: 0 for Left, 1 for Right.
			transform.parent.GetComponent<StoneStatueController>().HandDie(handStatueType);
		}
	}
}

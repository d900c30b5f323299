/*
 * Runs one body segment of the millipede boss. It sends damage to the boss controller's shared
 * health, runs seven abilities that each return a promise resolved when the move ends, and from
 * Update spawns timed snakes and minions once the boss reaches later phases. Several abilities
 * share a burrow cycle: BigJump or JumpAndKill hides the Spine model and turns off the collider,
 * then Reappear restores both. _isRetreat records that hidden state so TurnAbilities can bring the
 * body back before its reaction. Minions and snakes sit in lists that their death events shrink.
 * TurnAbilities and OnOrganDeath stop every coroutine, so coroutine steps of a running ability
 * stop there.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DanmakuStoryJumpLevel.Utils;
using UnityEngine;
using CjLib;
using Doozy.Engine.UI;
using PathologicalGames;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.Danmaku;
using Promises;
using Spine.Unity;
using Utils;

namespace Rebellion
{
	public class MillipedeBossBodyController : BossOrganController
	{
		/// <summary>
		/// Matches the seven public methods Ability0 through Ability6 below.
		/// </summary>
		public override int AbilityCount()
		{
			return 7;
		}
		
		private GameObject _gameObject;
		/// <summary>
		/// The setter keeps only a MillipedeBossController. Any other type is stored as null, and
		/// most members here use _bossController without a null check.
		/// </summary>
		public override BossController Boss
		{
			get => _bossController;
			set => _bossController = value as MillipedeBossController;
		}

		/// <summary>
		/// Constant z acceleration for BigJump. Together with HoriSpeed it sets how high the arc
		/// goes.
		/// </summary>
		[Range(0.0f, 500.0f)]
		public float Acc = 9.8f;
		[Range(0.0f, 100.0f)]
		public float JumpDistance = 7.0f;
		/// <summary>
		/// BigJump's coroutine ends once z reaches this value after the body has gone back through
		/// z = 0.
		/// </summary>
		[Range(0.0f, 100.0f)]
		public float Depth = 20;
		[Range(0.0f, 50.0f)]
		public float HoriSpeed = 2.0f;

		/// <summary>
		/// Timestamps of the last snake spawn and the last minion spawn. Wakeup resets both.
		/// </summary>
		private float _startAttack;
		private float _startAttack2;

		/// <summary>
		/// Minions spawned by SpawnMinion. OnMillipedeDead removes each one, and Ability4 uses the
		/// count as a cap of one.
		/// </summary>
		private List<Unit2> _randomEnemys = new List<Unit2>();

		
		private List<RetroSnakerCmp> _snakers = new List<RetroSnakerCmp>();
		
		private MillipedeBossController _bossController;
		private AbilityCmp _abilityCmp;
		private InputCmp _inputCmp;
		private DanmakuCmp _danmakuCmp;
		private ShieldCmp _shieldCmp;
		private Collider2D _interCollder;

		/// <summary>
		/// True from the start of a jump until Reappear's animation finishes. TurnAbilities reads
		/// it to decide whether to surface first.
		/// </summary>
		private bool _isRetreat;
		public override Health2 Stats {
			get { return _bossController.Stats;  }
		}

		/// <summary>
		/// Caches the sibling components that the abilities and the shield toggle use.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			_abilityCmp = GetComponent<AbilityCmp>();
			_inputCmp = GetComponent<InputCmp>();
			_danmakuCmp = GetComponent<DanmakuCmp>();
			_shieldCmp = GetComponent<ShieldCmp>();
			_interCollder = GetComponent<Collider2D>();
		}

		/// <summary>
		/// Restarts both spawn timers, so the first snake or creep wave comes a full interval after
		/// waking rather than at once.
		/// </summary>
		public void Wakeup()
		{
			_startAttack = Time.time;
			_startAttack2 = Time.time;
		}
		
		/// <summary>
		/// Boss must be assigned before Start runs, because the health link and the clip plane
		/// below go through it.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			SpineModel.PlayAnimation("idle", true, true);
			_gameObject = transform.Find("Model").gameObject;
			DamageSource = new DamageInfo(3f, 0f, false, DamageKind.Normal, true);
			
			var bossController = Boss as MillipedeBossController;
			// Damage taken by this segment's hurt component goes to the boss controller's health,
			// which Stats also exposes.
			HurtCmp.HealthComponent = bossController.Health;
			// Places the clip plane at the body's own height. The jump methods reset it the same
			// way before burrowing.
			_gameObject.GetComponent<ClippableSpine>().plane1Position.y = transform.position.y;
		}

		private void Update()
		{
			// Spawning runs only while the boss is awake and alive.
			if (!_bossController.IsAwake || _bossController.Dead)
			{
				return;
			}
			
			// Phase 2 and above attempt a snake every 15 s. RandomCreatSnake still does nothing
			// while one is alive.
			if (_bossController.Phase > 1 && Time.time - _startAttack > 15.0f)
			{
				_startAttack = Time.time;
				RandomCreatSnake();
			}
			
			// Phase 3 and above add one minion every 30 s through CreateCreeps.
			if (_bossController.Phase > 2 && Time.time - _startAttack2 > 30.0f)
			{
				_startAttack2 = Time.time;
				CreateCreeps();
			}
		}
		
		/// <summary>
		/// Burrowing jump to targetPoint. finishCallback fires when the jump launches, not when it
		/// lands. The returned promise resolves once the body has sunk to Depth and been snapped
		/// back to its landing point. The model stays hidden afterwards, so callers follow with
		/// Reappear.
		/// </summary>
		private IPromise2 BigJump(Vector2 targetPoint, Action finishCallback)
		{
			var finishPromise = new Promise();

			// Casting to Vector2 drops z, so the arc below starts at z = 0. The launch speed is
			// worked out for that starting depth.
			transform.position = (Vector2) transform.position;
			var hollow = AssetBundleManager.GetRecycledGameObject("boss/HollowEffect", true);
			hollow.transform.position = transform.position;
			TrashMan.despawnAfterDelay(hollow, 10);
			
			var clipSpine = _gameObject.GetComponent<ClippableSpine>();
			clipSpine.plane1Position.y = transform.position.y;
			clipSpine.UpdateMaterial();
			SpineModel.AttachEffectsToBody = false;
			SpineModel.RemoveBodyEffect();
			
			var st = 0;
			// The first animation event plays one sound and every later event plays another, with
			// st as the counter.
			SpineModel
				.PlayAnimationWithEvent("attack", () =>
				{
					if (st == 0)
					{
						Singleton<SoundManager>.Instance.PlayThrottled(54006, transform.position, false);
						st++;
					}
					else
					{
						Singleton<SoundManager>.Instance.PlayThrottled(54008, transform.position, false);
					}
				}, true)
				.ContinueWith(result =>
				{
					// Start Jump
					_isRetreat = true;
					if (!result)
					{
						return;
					}
					
					var firstPosition = transform.position;
					var velocity = new Vector3(0, 0, Acc);
					var distance = (Vector3) targetPoint - firstPosition;
					// Horizontal travel time, for example 7 units at HoriSpeed 2 gives 3.5 s.
					var time = distance.magnitude / HoriSpeed;
					
					var horiSpeed = distance.normalized * HoriSpeed;
					// Launch z speed is -Acc * time / 2, which brings z back to 0 exactly at time.
					// With Acc 9.8 and time 3.5, z = -17.15t + 4.9t², which is 0 again at t = 3.5.
					var accTotall = -velocity * time / 2;
					var speed = horiSpeed + accTotall;

					var passTime = 0.0f;
					var lastPosition = (Vector2) firstPosition;

					_gameObject.SetActive(false);
					_interCollder.enabled = false;

					var chain2 = (_bossController.Organ(1) as MillipedeBossBody2Controller);
						
					var chainFollow = chain2.ChainFollower;
					chainFollow.transform.position = lastPosition;
					// The second organ's chain stands in for the hidden body during the jump. It
					// starts at the launch point.
					chainFollow.Sort(2);

					var children = chainFollow.Chain;
					// Draw order along the chain runs one way when the jump heads toward +y and
					// the other way otherwise.
					if (speed.y > 0)
					{
						var order = 0;
						chainFollow.GetComponent<Renderer>().sortingOrder = order;
						for (int i = 0; i < children.Length; ++i)
						{
							children[i].GetComponent<Renderer>().sortingOrder = ++order;
						}
					}
					else
					{
						var order = children.Length;
						chainFollow.GetComponent<Renderer>().sortingOrder = order;
						for (int i = 0; i < children.Length; ++i)
						{
							children[i].GetComponent<Renderer>().sortingOrder = --order;
						}
					}
					
					chain2.gameObject.SetActive(true);

					CameraController.Instance.Shake(0.1f, 0, 30.0f, 2.0f, CameraController.ShakeType.Displace);
					Singleton<SoundManager>.Instance.PlayThrottled(54009, transform.position, false);

					passTime = 0.0f;
					bool landed = false;
					// The predicate moves the body along the arc each frame and returns true only
					// at z >= Depth. In the 7-unit example, z reaches 20 at about t = 4.4 s.
					StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, () =>
					{
						passTime += Time.deltaTime;
						transform.position = firstPosition + speed * passTime + 0.5f * velocity * passTime * passTime;
						var lastSpeed = speed + velocity * passTime;
						
						if (transform.position.z >= Depth)
						{
							return true;
						}
						
						// z >= 0 with z velocity <= 0 happens only at launch, so it is skipped.
						// The first frame with z >= 0 and positive z velocity is the landing: its
						// position is recorded and a second hollow effect spawns there.
						if (transform.position.z >= 0)
						{
							if (landed)
							{
								return false;
							}
							else
							{
								if (lastSpeed.z <= 0)
								{
									return false;
								}
								landed = true;
								lastPosition = transform.position;
				
								hollow = AssetBundleManager.GetRecycledGameObject("boss/HollowEffect", true);
								hollow.transform.position = lastPosition;
								TrashMan.despawnAfterDelay(hollow, 10);
							}
						}

						return false;
					},
						() =>
					{
						// Horizontal motion keeps going after landing, so the body snaps back to
						// the recorded landing point.
						transform.position = lastPosition;
						chain2.gameObject.SetActive(false);
						finishPromise.Resolve();
					}));
					if (finishCallback != null)
					{
						finishCallback();
					}
				});

			return finishPromise;
		}
		
		/// <summary>
		/// Hidden dash in a straight line at 12 units per second to targetPoint, dropping a crystal
		/// about every 0.1 s. For example, 6 units takes 0.5 s. The promise resolves after the snap
		/// to targetPoint, with the model still hidden.
		/// </summary>
		private IPromise2 JumpAndKill(Vector3 targetPoint)
		{
			var promise = new Promise();
			var speed = 12.0f;
			
			var clipSpine = _gameObject.GetComponent<ClippableSpine>();
			clipSpine.plane1Position.y = transform.position.y;
			clipSpine.UpdateMaterial();
			var gameConfig = Boss as MillipedeBossController;

			var hollow = AssetBundleManager.GetRecycledGameObject("boss/HollowEffect", true);
			hollow.transform.position = transform.position;
			TrashMan.despawnAfterDelay(hollow, 10);
			SpineModel.AttachEffectsToBody = false;
			SpineModel.RemoveBodyEffect();

			var st = 0;
			SpineModel
				.PlayAnimationWithEvent("attack", () =>
				{
					if (st == 0)
					{
						Singleton<SoundManager>.Instance.PlayThrottled(54006, transform.position, false);
						st++;
					}
					else
					{
						Singleton<SoundManager>.Instance.PlayThrottled(54008, transform.position, false);
					}
				}, true)
				.ContinueWith(result =>
				{
					_isRetreat = true;
					if (!result)
					{
						return;
					}
					
					_gameObject.SetActive(false);
					_interCollder.enabled = false;
					var hollow2 = AssetBundleManager.GetRecycledGameObject("boss/zhuandi", true);
					hollow2.transform.parent = transform;
					hollow2.transform.localPosition = Vector3.zero;
					
					var moveSpace = gameConfig.GetMoveSpaceInWorld();

					float passTime = 0;
					
					var direction = targetPoint - transform.position;
					var direct = direction.normalized;
					var time = direction.magnitude / speed;
					
					TrashMan.despawnAfterDelay(hollow2, time);
					
					Singleton<SoundManager>.Instance.PlayThrottled(54011, transform.position, false);
		
					// The predicate always returns false, so the move ends only at the timeout
					// that equals the travel time. Any frame overshoot is fixed by the snap below.
					StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, time, () =>
					{
						transform.position = transform.position + speed * direct * Time.deltaTime;
						if ((passTime += Time.deltaTime) > 0.1f)
						{
							passTime = 0.0f;
							var crystal = AssetBundleManager.GetRecycledGameObject("item/Crystal", true);
							crystal.transform.position = transform.position;
						}

						return false;
					},
						() =>
					{
						transform.position = targetPoint;
						promise.Resolve();
					}));
				});

			return promise;
		}

		/// <summary>
		/// Shows the model, turns the collider back on, faces the player and plays the surfacing
		/// animation. _isRetreat is cleared and the promise resolves only if that animation
		/// finishes successfully.
		/// </summary>
		private IPromise2 Reappear()
		{
			var promise = new Promise();

			var clipSpine = _gameObject.GetComponent<ClippableSpine>();
			clipSpine.plane1Position.y = transform.position.y;
			clipSpine.UpdateMaterial();

			_gameObject.SetActive(true);
			_interCollder.enabled = true;

			var target = Boss.PlayerUnit;
			if (target)
			{
				SpineModel.Flip(target.transform.position - transform.position);
			}

			var hollow = AssetBundleManager.GetRecycledGameObject("boss/HollowEffect", true);
			hollow.transform.position = transform.position;
			TrashMan.despawnAfterDelay(hollow, 10);

			Singleton<SoundManager>.Instance.PlayThrottled(54010, transform.position, false);
			SpineModel.PlayAnimation("attack2", false, true).ContinueWith(result =>
			{
				if (!result)
				{
					return;
				}

				_isRetreat = false;
				SpineModel.AttachEffectsToBody = true;
				SpineModel.PlayAnimation("idle", true, true);
				promise.Resolve();
			});

			return promise;
		}

		/// <summary>
		/// Spawns a minion with its AI off. Immunities are applied one frame later, and the AI is
		/// turned back on when the birth animation ends. phase is passed to SpawnCreep as its
		/// level.
		/// </summary>
		private void SpawnMinion(Vector2 position, int phase)
		{
			var creepId = 10098;
			var minion = UnitSpawnMgr.Instance.SpawnCreep(creepId, position, phase, UnitKind.Creep, false);
			minion.GetComponent<AiBrain>().enabled = false;

			var weaponId = minion.GetComponent<WeaponCmp>().GetWeapon(0).InstanceId.ToString();
			minion.GetComponent<ModelSpineCmp>().ToggleFlip(weaponId, false);

			// Registered here and removed in OnMillipedeDead, so _randomEnemys keeps only living
			// minions.
			minion.GetComponent<DeathComponent>().Died += OnMillipedeDead;
			_randomEnemys.Add(minion.Data);

			StartCoroutine(CoroutineExtensions.YieldEndOfFrame(this, () =>
			{
				minion.SetState(UnitState2.FireImmune | UnitState2.PoisonImmune | UnitState2.IceImmune | UnitState2.KnockBackImmune);
				minion.GetComponent<ModelSpineCmp>().PlayAnimation("born", false, true).ContinueWith(r =>
				{
					minion.GetComponent<AiBrain>().enabled = true;
				});
			}));
		}

		/// <summary>
		/// Unsubscribes and drops the minion from the list.
		/// </summary>
		private void OnMillipedeDead(Unit2 creep)
		{
			creep.GetSceneComponent<DeathComponent>().Died -= OnMillipedeDead;
			_randomEnemys.Remove(creep);
		}
		
		
		/// <summary>
		/// Aimed stream from danmaku 1's center toward the player. With no player, it resolves at
		/// once.
		/// </summary>
		public IPromise2 Ability0()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();
			
			if (_bossController.PlayerUnit)
			{
				var direction = (_bossController.PlayerUnit.transform.position - _danmakuCmp.Danmakus[1].Center.position).normalized;
				SpineModel.Flip(direction);
				SpineModel.PlayAnimation("attack10", false, true).ContinueWith(r =>
				{
					if (!r)
					{
						return;
					}
					
					SpineModel.PlayAnimation("attack100", true, true);
					float wait;
					// Later phases fire for twice as long: 3 s instead of 1.5 s.
					if (_bossController.Phase > 1)
					{
						wait = 3.0f;
					}
					else
					{
						wait = 1.5f;
					}
					
					// Every 0.35 s it re-aims at the player and fires pattern 1 or 2, because the
					// integer Range upper bound is exclusive. Each shot gets -5 to 4 degrees of
					// integer spread. The predicate never ends early, so polling lasts the whole
					// wait.
					StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, wait, () =>
					{
						if (_bossController.PlayerUnit)
						{
							direction = (_bossController.PlayerUnit.transform.position - _danmakuCmp.Danmakus[1].Center.position).normalized;
						}

						var index = UnityEngine.Random.Range(1, 2 + 1);
						var rot = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-5, 5)) * direction;
						_danmakuCmp.SetDirect(index, rot);
						_danmakuCmp.Play(index);
						
						return false;
					}, 0.35f, ()=>
					{
						SpineModel.PlayAnimation("attack1000", false, true).ContinueWith(done =>
						{
							if (!done)
							{
								return;
							}

							abilityDone.Resolve();
						});
					}));
				});
			}
			else
			{
				abilityDone.Resolve();
			}

			return abilityDone;
		}

		/// <summary>
		/// Jump ability. It aims at the player when the player stands inside the move space at a
		/// planar distance within 1 of JumpDistance, for example 6 to 8 for a distance of 7.
		/// </summary>
		public IPromise2 Ability1()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();
			
			var gameConfig = _bossController as MillipedeBossController;
			var moveSpace = gameConfig.GetMoveSpaceInWorld();
			var targetTarget = gameConfig.PlayerUnit;
			bool isTargetTarget = false;
			Vector2? targetPoint = null;
			if (targetTarget)
			{
				var pos = targetTarget.transform.position;
				if (moveSpace.Contains(pos))
				{
					if (Mathf.Abs(((Vector2)(pos - transform.position)).magnitude - JumpDistance) < 1.0f)
					{
						targetPoint = pos;
						isTargetTarget = true;
					}
				}
			}

			if (!isTargetTarget)
			{
				var angle = UnityEngine.Random.Range(0, 360);
				// Otherwise it tries eleven points JumpDistance away, 36 degrees apart from a
				// random start angle, and takes the first one inside the move space. The last try,
				// at i = 360, repeats the start angle.
				for (int i = 0; i <= 360; i += 36)
				{
					var curPos = (Vector2) transform.position + GeometryUtils.DegreeToVector2(angle + i) * JumpDistance;
					if (moveSpace.Contains(curPos))
					{
						targetPoint = curPos;
						break;
					}
				}
			}

			// With no reachable point, the ability ends without moving.
			if (!targetPoint.HasValue)
			{
				abilityDone.Resolve();
				return abilityDone;
			}
		
			// The barrage fires at launch. Two seconds after the jump finishes, the body surfaces
			// and the ability resolves.
			BigJump(targetPoint.Value, () =>
			{
				FireBarrage(moveSpace);
			}).ContinueWith(() =>
			{
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 2.0f, () =>
				{
					Reappear().ContinueWith(() =>
					{
						abilityDone.Resolve();
					});
				}));
			});
			
			return abilityDone;
		}

		/// <summary>
		/// Lobs six parabolic bullets at random move-space points, each snapped to the center of
		/// its map cell.
		/// </summary>
		private void FireBarrage(Rect moveSpace)
		{
			var layout = MapSystem.Instance2.Layout;
			var bulletData = ConfigManager.Instance.GetBulletData(16136);
			Singleton<SoundManager>.Instance.PlayThrottled(54003, transform.position, false);

			for (int i = 0; i < 6; ++i)
			{
				var targetPoint = new Vector2(UnityEngine.Random.Range(moveSpace.xMin, moveSpace.xMax),
					UnityEngine.Random.Range(moveSpace.yMin, moveSpace.yMax));
				targetPoint = layout.ToWorld(layout.ToCell(targetPoint));
				var offset = targetPoint - (Vector2) transform.position;

				var unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, UnitCmp.Team, transform.position);
				unit.Owner = UnitCmp.Controller.Data;
				var bullet = unit.GetComponent<BulletCmp>();
				bullet.Damage = 3f;
				var skeleton = bullet.GetComponentInChildren<SkeletonAnimation>();
				skeleton.state.SetAnimation(0, "1", false);

				var move = bullet.MoveBehaviour as ParabolaMove;
				// Each bullet lives 0.8 to 2 times its configured life. Its animation switches to
				// "2" 1.2 s before that life ends.
				var life = bulletData.Life * UnityEngine.Random.Range(0.8f, 2f);
				move.Move(offset.normalized, offset.magnitude, 2f * UnityEngine.Random.Range(0.7f, 1f), parabola =>
				{
					Singleton<SoundManager>.Instance.PlayThrottled(54005, targetPoint, false);
					bullet.StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.4f, () =>
					{
						var danmaku = unit.GetComponent<DanmakuCmp>();
						// On landing, and 0.4 s later, the bullet plays max(1, Phase) distinct
						// patterns sampled from 0 to 8. For example, phase 3 plays 3 of the 9.
						var count = Mathf.Max(1, _bossController.Phase);
						var indices = RandomHelper.Sample(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, count);
						for (int j = 0; j < indices.Length; ++j)
						{
							danmaku.Play(indices[j]);
						}

						CameraController.Instance.Shake(0.2f, 0f, 2f, 0.2f, CameraController.ShakeType.Displace);
					}));
				});

				bullet.StartCoroutine(CoroutineExtensions.YieldDelay(this, life - 1.2f, () =>
				{
					skeleton.state.SetAnimation(0, "2", true);
					Singleton<SoundManager>.Instance.PlayThrottled(54001, targetPoint, false);
				}));
				bullet.SetLife(life);
				bullet.StartLife();
			}
		}
		
		/// <summary>
		/// Every event of the attack8 animation spawns a wave effect 4 units above the body and
		/// casts the sound-wave ability at the body. The ability resolves when the animation
		/// succeeds.
		/// </summary>
		public IPromise2 Ability2()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();
			
			SpineModel.PlayAnimationWithEvent("attack8", ()=>
				{
					Singleton<SoundManager>.Instance.PlayThrottled(54007, transform.position, false);
					GameObject waveObj = AssetBundleManager.GetRecycledGameObject("ability/SpiderManWaveEffect", true);
					waveObj.transform.position = transform.position + Vector3.up * 4;
					waveObj.GetComponent<BaseEffect>().Play(false, -1f);
					
					var ability = _abilityCmp.GetAbilityByName("spiderman_sound_wave");
					_inputCmp.CastAbilityOnPosition(ability, transform.position);
				}).ContinueWith(r =>
				{
					if (!r)
					{
						return;
					}

					abilityDone.Resolve();
				});

			return abilityDone;
		}
		
		/// <summary>
		/// Does nothing and resolves at once.
		/// </summary>
		public IPromise2 Ability3()
		{
			var abilityDone = new Promise();

			abilityDone.Resolve();

			return abilityDone;
		}

		public IPromise2 Ability4()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();

			// At most one summoned minion at a time. With one alive, the ability resolves without
			// acting.
			if (_randomEnemys.Count >= 1)
			{
				abilityDone.Resolve();
				return abilityDone;
			}

			var createCount = 1;
			// With the count at 0, this stays 1.
			createCount = Mathf.Min(1 - _randomEnemys.Count, createCount);
			
			Singleton<SoundManager>.Instance.PlayThrottled(54011, transform.position, false);
			// The promise follows the animation only, and the spawns below run on their own timer.
			SpineModel.PlayAnimation("attack5", false, true).ContinueWith( r =>
			{
				if (!r)
				{
					return;
				}
				
				abilityDone.Resolve();
			});
				
			var gameConfig = Boss as MillipedeBossController;
			var moveSpace = gameConfig.GetMoveSpaceInWorld();
			
			var layout = MapSystem.Instance2.Layout;
			
			float interval = 0.0f;
			// The current room index becomes the minion's spawn level.
			var phase = MapSystem.Instance2.Maps.CurrentRoomIndex;
			
			for (int id = 0; id < createCount; ++id)
			{
				Vector2 p = new Vector2(UnityEngine.Random.Range(moveSpace.min.x, moveSpace.max.x),
					UnityEngine.Random.Range(moveSpace.min.y, moveSpace.max.y));

				layout.FindNearestSpaceFromWorld(moveSpace.center, null, 0);
				// The minion always appears at the cell center of the move space's center, with
				// 0.8 s between spawns if the count were higher.
				var transPoint = layout.ToWorld(layout.ToCell(moveSpace.center));

				StartCoroutine(CoroutineExtensions.YieldDelay(this, interval, () =>
				{
					SpawnMinion(transPoint, phase);
				}));
				interval += 0.8f;
			}

			return abilityDone;
		}

		/// <summary>
		/// Dashes hidden to the arena's center cell. It shakes the camera and starts surfacing.
		/// After 0.5 s it casts the boom ability and plays four of the patterns 3 to 11. Reappear
		/// runs alongside that delay, not after it.
		/// </summary>
		public IPromise2 Ability5()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();

			var moveSpace = _bossController.GetMoveSpaceInWorld();
			
			var layout = MapSystem.Instance2.Layout;
			var point = layout.ToWorld(layout.ToCell(moveSpace.center));
			JumpAndKill(point).ContinueWith(() =>
			{
				CameraController.Instance.Shake(0.1f, 0f, 30f, 0.2f, CameraController.ShakeType.Displace);
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () =>
				{
					var ability = _abilityCmp.GetAbilityByName("boom_ability");
					_inputCmp.CastAbilityOnPosition(ability, transform.position);

					var indices = RandomHelper.Sample(new int[] { 3, 4, 5, 6, 7, 8, 9, 10, 11 }, 4);
					for (int i = 0; i < indices.Length; ++i)
					{
						var center = _danmakuCmp.Danmakus[indices[i]].Center.position;
						// Each chosen pattern's center is moved to its cell center before playing,
						// and the moved position stays for later casts.
						_danmakuCmp.Danmakus[indices[i]].Center.position = layout.ToWorld(layout.ToCell(center));
						_danmakuCmp.Play(indices[i]);
					}
				}));
				Reappear().ContinueWith(() =>
				{
					abilityDone.Resolve();
				});
			});

			return abilityDone;
		}
		
		/// <summary>
		/// Same dash and surfacing as Ability5, but after the boom only pattern 12 plays.
		/// </summary>
		public IPromise2 Ability6()
		{
			var state = UnityEngine.Random.value;
			var abilityDone = new Promise();
			
			var moveSpace = _bossController.GetMoveSpaceInWorld();
			
			var layout = MapSystem.Instance2.Layout;
			var point = layout.ToWorld(layout.ToCell(moveSpace.center));
			JumpAndKill(point).ContinueWith(() =>
			{
				CameraController.Instance.Shake(0.1f, 0f, 30f, 0.2f, CameraController.ShakeType.Displace);
				StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () =>
				{
					var ability = _abilityCmp.GetAbilityByName("boom_ability");
					_inputCmp.CastAbilityOnPosition(ability, transform.position);
					_danmakuCmp.Play(12);
				}));
				Reappear().ContinueWith(() =>
				{
					abilityDone.Resolve();
				});
			});
			
			return abilityDone;
		}

		
		/// <summary>
		/// Allows one snake at a time, and only while a player exists. It picks one of the four
		/// boss bullet points. Cases 0 to 3 set Right, Left, Up and Down, and each start point is
		/// shifted 0.34 units in its direction.
		/// </summary>
		private void RandomCreatSnake()
		{
			//神蛇怪
			if (_bossController.PlayerUnit && _snakers.Count < 1)
			{
				//创建
				var layout = MapSystem.Instance2.Layout;

				var moveSpace = _bossController.MoveSpace;
				moveSpace.position = _bossController.transform.localToWorldMatrix.MultiplyPoint3x4(moveSpace.position);

				var vecs = new []{ _bossController.BulletPoint1.position + new Vector3(0.34f, 0), 
					_bossController.BulletPoint2.position - new Vector3(0.34f, 0), 
					_bossController.BulletPoint3.position + new Vector3(0f, 0.34f), 
					_bossController.BulletPoint4.position - new Vector3(0f, 0.34f) };
				
				var state = UnityEngine.Random.Range(0, 4);
				var point = vecs[state];
				var naviPoint = layout.ToCell(point);
				
				var snakerO = AssetBundleManager.GetRecycledGameObject("boss/Snake", true);
				var snakerIns = snakerO.GetComponent<RetroSnakerCmp>();
				Singleton<SoundManager>.Instance.PlaySound(54002, true);
				switch (state)
				{
					case 0:
						snakerIns.InitDirection = RetroSnakerCmp.Direction.Right;
						break;
					case 1:
						snakerIns.InitDirection = RetroSnakerCmp.Direction.Left;
						break;
					case 2:
						snakerIns.InitDirection = RetroSnakerCmp.Direction.Up;
						break;
					case 3:
						snakerIns.InitDirection = RetroSnakerCmp.Direction.Down;
						break;
				}

				snakerIns.Target = _bossController.PlayerUnit.transform;

				snakerIns.Owner = UnitCmp.Controller.Data;
				snakerIns.transform.position = layout.ToWorld(naviPoint);
				snakerIns.Init();
				// The snake stays still for 1 s after Init before Startup sets it moving.
				snakerIns.StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, () =>
				{
					snakerIns.Startup();
				}));
				// OnSnakeDie removes the snake from the list, which reopens the single slot.
				snakerIns.Died += OnSnakeDie;
				_snakers.Add(snakerIns);
			}
		}

		private void OnSnakeDie(RetroSnakerCmp snake)
		{
			Singleton<SoundManager>.Instance.StopSfx();
			Singleton<SoundManager>.Instance.PlayThrottled(54004, transform.position, false);
			_snakers.Remove(snake);
		}

		/// <summary>
		/// Adds one minion at the move-space center cell. It does not check how many minions
		/// already exist.
		/// </summary>
		private void CreateCreeps()
		{
			var moveSpace = (Boss as MillipedeBossController).GetMoveSpaceInWorld();
			var layout = MapSystem.Instance2.Layout;

			float interval = 0.0f;
			var phase = MapSystem.Instance2.Maps.CurrentRoomIndex;

			for (int id = 0; id < 1; ++id)
			{
				Vector2 p = new Vector2(UnityEngine.Random.Range(moveSpace.min.x, moveSpace.max.x),
					UnityEngine.Random.Range(moveSpace.min.y, moveSpace.max.y));

				layout.FindNearestSpaceFromWorld(moveSpace.center, null, 0);
				var transPoint = layout.ToWorld(layout.ToCell(moveSpace.center));

				StartCoroutine(CoroutineExtensions.YieldDelay(this, interval, () =>
				{
					SpawnMinion(transPoint, phase);
				}));
				interval += 0.8f;
			}
		}
		

		/// <summary>
		/// Cancels tweens keyed to this object's id and all coroutines, then brings the model back
		/// with the clip plane pushed far down so it is drawn uncut.
		/// </summary>
		protected override void OnOrganDeath(Unit2 srcActor)
		{
			DG.Tweening.DOTween.Kill(GetInstanceID());
			StopAllCoroutines();
			
			_gameObject.SetActive(true);
			_interCollder.enabled = true;
			var clipSpine = _gameObject.GetComponent<ClippableSpine>();
			clipSpine.plane1Position.y = -10000.0f;
			clipSpine.UpdateMaterial();
			
			
			// Walks backward because each Die call reaches OnMillipedeDead, which removes that
			// entry from the list.
			for (int i = _randomEnemys.Count - 1; i >= 0; --i)
			{
				_randomEnemys[i].GetSceneComponent<DeathComponent>().Die(null, null, true);
			}

			{
				_danmakuCmp.StopAll();
			}
			
			{
				var boom = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
				boom.transform.position = transform.position + new Vector3(0, 2.36f);
			}

			// A long shake now and a second shake 4 s later, then the boss drops its items at this
			// spot.
			CameraController.Instance.Shake(0.1f, 0, 80, 4, CameraController.ShakeType.Displace);
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 4.0f, () =>
			{
				CameraController.Instance.Shake(0.5f, 0, 20, 1, CameraController.ShakeType.Displace);
			}));
			
			_bossController.DropItem(transform.position);
		}
		
		/// <summary>
		/// When Testphase reports a phase change, abilities switch to the new phase. The boss
		/// controller dies when the shared health reaches 0 or less, and the boss UI is refreshed
		/// on every hit.
		/// </summary>
		public override void OnTakeDamage(Unit2 source, DamageInfo damage)
		{
			if (_bossController.Testphase())
			{
				_bossController.TurnAbilities(_bossController.Phase, true);
			}

			var hurt = _bossController.Health.UnitData;
			if (hurt.Current <= 0)
			{
				_bossController.GetComponent<DeathComponent>().Die(null, null, true);
			}
			
			if (BossMessageUI.Instance)
			{
				BossMessageUI.Instance.SetBossMessage(hurt, false, 0);
			}
			
		}

		/// <summary>
		/// The shield effect follows the invincibility flag.
		/// </summary>
		public override void Invincible(bool invincible)
		{
			base.Invincible(invincible);

			if (invincible)
			{
				_shieldCmp.EnableShield();
			}
			else
			{
				_shieldCmp.DisableShield();
			}
		}

		
		public void Idle(bool needReaction = true)
		{
			if (needReaction)
			{
				SpineModel.PlayAnimation("idle", true, true);
			}
		}

		
		/// <summary>
		/// Phase switch. It cancels tweens, coroutines and danmaku, sets the animation speed for
		/// phases 0 to 3 (1, 1.2, 1.5 and 1.9; any other value leaves it unchanged), and grants 4 s
		/// of invincibility.
		/// </summary>
		public IPromise2 TurnAbilities(int target, bool needReaction = true)
		{
			var promise = new Promise();

			DG.Tweening.DOTween.Kill(GetInstanceID());
			
			StopAllCoroutines();
			
			_danmakuCmp.StopAll();
			
			switch (target)
			{
				case 0:
					SpineModel.SetTimeScale(1);
					break;
				
				case 1:
					SpineModel.SetTimeScale(1.2f);
					break;
				
				case 2:
					SpineModel.SetTimeScale(1.5f);
					break;
				
				case 3:
					SpineModel.SetTimeScale(1.9f);
					break;
			}
			
			Invincible(true);
			
			// StopAllCoroutines above also cancels an earlier call's pending shield-off. This
			// restarts the 4 s from now.
			StartCoroutine(CoroutineExtensions.YieldDelay(this, 4.0f, () =>
			{
				Invincible(false);
			}));
			
			if (needReaction)
			{
				// A hidden body surfaces first, so the reaction animation plays on a visible
				// model. The promise resolves when that animation ends, whatever its result.
				if (_isRetreat)
				{
					Reappear().Done(() =>
					{
						SpineModel.PlayAnimation("wudi", false, true).ContinueWith(r =>
						{
							promise.Resolve();
						});
					});
				}
				else
				{
					SpineModel.PlayAnimation("wudi", false, true).ContinueWith(r =>
					{
						promise.Resolve();
					});
				}
			}
			else
			{
				promise.Resolve();
			}
			
			return promise;
		}
	}
}

/*
 * Runs one body part of the bee boss: timed attack abilities, two passive spawners and movement
 * driven by a Rigidbody2D. Each AbilityN returns a promise that resolves when its attack ends, and
 * the combo abilities chain two of them with Promise.Sequence. Movement sets the body's velocity
 * and keeps one timer coroutine in moveCoroutine, which MoveTo, Move and Idle share. Attacks
 * rotate shared danmaku emitter centers and reset them afterwards. OnOrganDeath and TurnAbilities
 * kill tweens tagged with this instance's ID, stop every coroutine and danmaku, and halt the body.
 */
namespace Rebellion
{
    using Danmaku;
    using DG.Tweening;
    using Geometry;
    using Rebellion.AssetBundles;
    using Promises;
    using Spine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utils;
    using Random = UnityEngine.Random;

    public class BeeBossBodyController : BossOrganController
    {
        /// <summary>
        /// Units per second. RandomMovePosition multiplies it by a duration and MoveTo divides the
        /// distance by it again, so an unclipped random move always takes the requested duration
        /// whatever this value is.
        /// </summary>
        public float MovementSpeed = 12;
        public float BeeMaxLimit = 5;

        private BeeBossController bossController;
        private DanmakuCmp danmakuCmp;
        private Rigidbody2D body;
        private ShieldCmp shieldCmp;
        /// <summary>
        /// Number of spawned bees still alive: SpawnBees raises it and OnBeeDied lowers it. It also
        /// shortens the wait between spawns.
        /// </summary>
        private float beeCount;
        /// <summary>
        /// Timer of the current timed move. Starting a new timed move or calling Idle stops it, so
        /// at most one move timer runs at once.
        /// </summary>
        private Coroutine moveCoroutine;
        /// <summary>
        /// Orbit and bee intervals are in seconds. The Min values are floors that the health-based
        /// and bee-count-based reductions cannot go below.
        /// </summary>
        private float orbitBulletInterval = 10;
        private float orbitBulletMinInterval = 3;
        private float beeSpawnInterval = 18;
        private float beeSpawnMinInterval = 6;


        public override Health2 Stats
        {
            get { return bossController.Stats; }
        }
        public override BossController Boss
        {
            get { return bossController; }
            // The cast uses as, so assigning any controller that is not a BeeBossController leaves
            // bossController null.
            set { bossController = value as BeeBossController; }
        }
        public override int AbilityCount()
        {
            // Matches the thirteen public methods Ability0 to Ability12.
            return 13;
        }

        protected override void Awake()
        {
            // Caches the components that later code needs: body for every move, shieldCmp for
            // Invincible, danmakuCmp for all emitters.
            base.Awake();
            body = GetComponent<Rigidbody2D>();
            shieldCmp = GetComponent<ShieldCmp>();
            danmakuCmp = GetComponent<DanmakuCmp>();
        }

        protected override void Start()
        {
            base.Start();
            // 播放站姿
            SpineModel.PlayAnimation("idle", true, true);

            // Contact damage for this organ.
            DamageSource = new DamageInfo(3f, 0f, false, DamageKind.Normal, true);
            // Routes hits on this organ into the boss's own Health. This dereferences
            // bossController, so Boss must be set before Start runs.
            HurtCmp.HealthComponent = bossController.Health;
        }

        // 根据当前区域和时间随机一个目标点
        private Vector2 RandomMovePosition(float duration)
        {
            Rect toSpace = bossController.MoveSpace;
            // Only the rect's corner is moved into world space through the boss transform. The
            // width and height are used unchanged.
            toSpace.position = (Vector2)bossController.transform.localToWorldMatrix.MultiplyPoint3x4((Vector3)toSpace.position);
            Vector2 direct = GeometryUtils.RadianToVector2(Random.Range(0f, Mathf.PI * 2f));
            // Travel distance: with speed 12 and duration 0.5 the candidate point lies 6 units
            // away in a random direction.
            float toSpeed = MovementSpeed * duration;
            Vector2 toPosition = (Vector2)transform.position + (direct * toSpeed);
            if (!toSpace.Contains(toPosition))
            {
                Vector2[] newPoints;
                // When the candidate point falls outside the area, the first crossing between the
                // straight path and the rect's edge becomes the target. With no crossing the boss
                // stays where it is.
                if (GeometryUtil.IntersectRect(toSpace, new LineSegment(transform.position, toPosition), out newPoints) > 0)
                {
                    toPosition = newPoints[0];
                }
                else
                {
                    toPosition = transform.position;
                }
            }
            return toPosition;
        }


        // 技能1：双向三角形子弹，从背后发射3秒或者60个左右
        private IPromise2 FireBulletVolley(int danmakuIndex)
        {
            var buf = new
            {
                danmakuIndex = danmakuIndex,
                promise = new Promise()
            };

            // First stage: a poll given a 0.5 span and a 0.1 step. Each tick spawns a pair of
            // bullets, and its callback always returns false.
            StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, 0.5f,
                () =>
                {
                    Vector3[] directList = { Vector3.left, Vector3.right };
                    for (int i = 0; i < 2; i++)
                    {
                        var data = ConfigManager.Instance.GetBulletData(16075);
                        // The two bullets appear 2 units left and right of the model center.
                        var unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(data.Prefab, data.Id, UnitCmp.Team, SpineModel.Center + (directList[i] * 2));
                        var bullet = unit.GetComponent<BulletCmp>();
                        // Parenting to the body collider makes each bullet follow the boss, and
                        // CircularMove then orbits it around that same parent.
                        bullet.transform.parent = SpineModel.BodyCollider.transform;
                        unit.Owner = UnitCmp.Controller.Data;

                        bullet.Damage = 2;
                        bullet.AdjustShadowPosition(3);
                        bullet.StartMoveBullet(directList[i]);
                        bullet.AdjustShadowPosition(0.75f);
                        bullet.GetComponent<CircularMove>().RotateAroundTransform = bullet.transform.parent;

                        Singleton<SoundManager>.Instance.PlayThrottled(50003, transform.position, false);
                    }

                    return false;
                },
                0.1f,
                () =>
                {
                    // Second stage: a poll with a 3.5 span and a step of 1. When it finishes, the
                    // boss idles and the ability's promise resolves.
                    int step = 1;
                    StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, 3.5f,
                        () =>
                        {
                            // step - 0.5 gives 0.5 seconds of travel, at most 6 units at the
                            // default speed, so the move can finish before the next one-second
                            // tick.
                            var direct = RandomMovePosition(step - 0.5f);
                            // The danmaku fires only after the move's promise resolves, so it is
                            // aimed from where the boss stops. Each new MoveTo stops the previous
                            // move's timer.
                            MoveTo(direct).Then(() =>
                            {
                                if (bossController.PlayerUnit != null)
                                {
                                    var target = bossController.PlayerUnit.GetComponent<ModelCmp>().Center;
                                    var dir = (target - danmakuCmp.Danmakus[danmakuIndex].Center.position);
                                    // The aim is only changed when a player exists. Otherwise the
                                    // emitter keeps its last direction.
                                    danmakuCmp.SetDirect(danmakuIndex, dir);
                                }
                                danmakuCmp.Play(danmakuIndex);
                            });
                            return false;
                        },
                        step,
                        () =>
                        {
                            Idle();
                            buf.promise.Resolve();
                        }));
                }));

            return buf.promise;
        }
        public IPromise2 Ability0()
        {
            return FireBulletVolley(2);
        }

        // 技能2：双向爆珠攻击
        private IPromise2 FireAimedDanmaku(int danmakuIndex)
        {
            var buf = new
            {
                danmakuIndex = danmakuIndex,
                promise = new Promise()
            };

            // 根据玩家位置调整弹幕方向
            if (bossController.PlayerUnit)
            {
                // The aim is set once, before the animation, from the player's model center to the
                // emitter center.
                var target = bossController.PlayerUnit.GetComponent<ModelCmp>().Center;
                var dir = (target - danmakuCmp.Danmakus[buf.danmakuIndex].Center.position);
                danmakuCmp.SetDirect(buf.danmakuIndex, dir);
            }

            // The event callback fires the danmaku and plays a sound for each animation event of
            // attack4.
            SpineModel.PlayAnimationWithEvent("attack4",
                () =>
                {
                    danmakuCmp.Play(buf.danmakuIndex);
                    Singleton<SoundManager>.Instance.PlayThrottled(50009, transform.position, false);
                }, true, 1, true)
                .Then(b =>
                {
                    // The promise resolves only when the animation's result flag is true.
                    if (!b) return;
                    buf.promise.Resolve();
                });

            return buf.promise;
        }
        public IPromise2 Ability1()
        {
            return FireAimedDanmaku(3);
        }

        // 技能3：翻滚圈子
        public IPromise2 Ability2()
        {
            var buf = new
            {
                promise = new Promise()
            };

            // The move runs for the whole length of attack6, so the boss drifts while spinning.
            float animationTime = SpineModel.GetAnimationInfo("attack6").duration;
            Vector2 randomDirect = RandomMovePosition(animationTime);

            // playAnimation is false so the move animation does not replace attack6. The move's
            // promise is not awaited.
            MoveTo(randomDirect, 1, false);

            var buf2 = new
            {
                rotationSpeed = 18f
            };

            SpineModel.PlayAnimationWithEvent("attack6",
                () =>
                {
                    // Each event adds another 18 degrees to emitter 0, so successive bursts fan
                    // out: the third burst is turned 54 degrees from the first.
                    danmakuCmp.Danmakus[0].Center.Rotate(Vector3.forward, buf2.rotationSpeed);
                    danmakuCmp.Play(0);
                    Singleton<SoundManager>.Instance.PlayThrottled(50002, transform.position, false);
                }, true, 1, true)
                .Then(b =>
                {
                    // The rotation is reset before the result check, so emitter 0 is clean even
                    // when the animation reports false.
                    danmakuCmp.Danmakus[0].Center.rotation = Quaternion.identity;
                    if (!b) return;
                    Idle();
                    buf.promise.Resolve();

                });

            return buf.promise;
        }

        // 技能4：旋转发射弹幕
        private IPromise2 FireSpinningDanmaku(float rotationSpeed, float duration, float interval)
        {
            var buf = new
            {
                duration = duration,
                rotationSpeed = rotationSpeed,
                interval = interval,
                promise = new Promise()
            };

            // Emitter 1 starts from zero rotation, so each use sweeps the same arc.
            danmakuCmp.Danmakus[1].Center.localRotation = Quaternion.identity;
            Singleton<SoundManager>.Instance.PlayThrottled(50007, transform.position, false);

            SpineModel.PlayAnimationWithEvent("attack3",
                () =>
                {
                    var buf2 = new
                    {
                        onAttackEvent = new Spine.AnimationState.AnimationEventHandler((t, @event) =>
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(50005, transform.position, false);
                        })
                    };
                    // attack2 plays on track 1, and the sound handler is attached to every
                    // non-null track entry returned.
                    var tList = SpineModel.PlayAnimationRetTrack("attack2", 1, false, true);
                    for (int i = 0; i < tList.Count; i++)
                    {
                        if (tList[i] != null)
                        {
                            tList[i].Event += buf2.onAttackEvent;
                        }
                    }

                    // The spin only starts from inside the attack3 event callback. The promise
                    // resolves when this poll ends.
                    StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, buf.duration,
                        () =>
                        {
                            // rotationSpeed is in degrees per second. Each tick turns by
                            // rotationSpeed × interval, for example 53 × 0.2 = 10.6 degrees, then
                            // fires.
                            danmakuCmp.Danmakus[1].Center.Rotate(Vector3.forward, buf.rotationSpeed * buf.interval);
                            danmakuCmp.Play(1);

                            Singleton<SoundManager>.Instance.PlayThrottled(50006, transform.position, false);

                            return false;
                        },
                        buf.interval,
                        () =>
                        {
                            // The rotation is reset on completion so the next spin starts from
                            // zero.
                            danmakuCmp.Danmakus[1].Center.localRotation = Quaternion.identity;
                            buf.promise.Resolve();
                        }));
                }, true, 1, true)
                ;

            return buf.promise;
        }
        public IPromise2 Ability3()
        {
            var buf = new
            {
                target = bossController.transform.localToWorldMatrix.MultiplyPoint3x4(bossController.MoveSpace.center),
            };

            // Passing factories means each step is only created when the sequence calls it, so the
            // spin starts after the move.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return MoveTo(buf.target); },
                () => { return FireSpinningDanmaku(53, 3.5f, 0.2f); },
            });
        }

        // 技能5：攻击
        public IPromise2 Ability4()
        {
            return FireBulletVolley(5);
        }

        // 技能6：前方攻击
        public IPromise2 Ability5()
        {
            var buf = new
            {
                promise = new Promise()
            };
            // Local to one call and captured by the event closure, so every cast starts counting
            // from zero.
            int hitCount = 0;

            float animationTime = SpineModel.GetAnimationInfo("attack1").duration;
            Vector2 randomDirect = RandomMovePosition(animationTime);

            MoveTo(randomDirect, 1, false);

            var buf2 = new
            {
                rotationSpeed = 18f
            };

            SpineModel.PlayAnimationWithEvent("attack1",
                () =>
                {
                    // The first three events fire emitter 0. The fourth and later events switch to
                    // emitter 6 with a different sound.
                    if (hitCount < 3)
                    {
                        danmakuCmp.Danmakus[0].Center.Rotate(Vector3.forward, buf2.rotationSpeed);
                        danmakuCmp.Play(0);
                        Singleton<SoundManager>.Instance.PlayThrottled(50002, transform.position, false);
                    }
                    else
                    {
                        danmakuCmp.Danmakus[6].Center.Rotate(Vector3.forward, buf2.rotationSpeed);
                        danmakuCmp.Play(6);

                        Singleton<SoundManager>.Instance.PlayThrottled(50001, transform.position, false);
                    }
                    hitCount++;

                }, true, 1, true)
                .Then(b =>
                {
                    // Both emitters are reset whatever the animation reports. Idle runs and the
                    // promise resolves only on true.
                    danmakuCmp.Danmakus[0].Center.rotation = Quaternion.identity;
                    danmakuCmp.Danmakus[6].Center.rotation = Quaternion.identity;
                    if (!b) return;
                    Idle();
                    buf.promise.Resolve();
                });

            return buf.promise;
        }

        // 技能7：强悍弹幕攻击
        public IPromise2 Ability6()
        {
            int additionTime = 7;
            // The integer Random.Range excludes its maximum, so this is 1 to 4.
            int dashRounds = Random.Range(1, 5);
            var buf = new
            {
                target = bossController.transform.localToWorldMatrix.MultiplyPoint3x4(bossController.MoveSpace.center),
                dashDistance = 53,
                dashRounds = dashRounds,
                dashDelay = 0.2f,
                mirrorRounds = additionTime - dashRounds
            };
            
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return MoveTo(buf.target); },
                () => { return FireSpinningDanmaku(buf.dashDistance, buf.dashRounds, buf.dashDelay); },
                () => { return FireSpinningDanmaku(-buf.dashDistance, buf.mirrorRounds, buf.dashDelay); },
            });
        }

        // 技能8：双向爆珠攻击
        public IPromise2 Ability7()
        {
            return FireAimedDanmaku(7);
        }

        // 技能9：强悍弹幕攻击+冲锋
        private IPromise2 Ability8First()
        {
            return Ability2();
        }
        private IPromise2 Ability8Second()
        {
            return Ability0();
        }
        public IPromise2 Ability8()
        {
            // Sequence: Ability2, the rolling burst, then Ability0, the bullet volley on emitter
            // 2.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return Ability8First(); },
                () => { return Ability8Second(); },
            });
        }

        // 技能10：冲撞+弹幕攻击
        private IPromise2 Ability9First()
        {
            return Ability5();
        }
        private IPromise2 Ability9Second()
        {
            return Ability4();
        }
        public IPromise2 Ability9()
        {
            // Sequence: Ability5, the front attack, then Ability4, the bullet volley on emitter 5.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return Ability9First(); },
                () => { return Ability9Second(); },
            });
        }

        // 技能11：冲撞+弹幕攻击
        private IPromise2 Ability10First()
        {
            return Ability2();
        }
        private IPromise2 Ability10Second()
        {
            return Ability3();
        }
        public IPromise2 Ability10()
        {
            // Sequence: Ability2, then Ability3, which moves to the center and spins.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return Ability10First(); },
                () => { return Ability10Second(); },
            });
        }

        // 技能12：冲撞+弹幕攻击
        private IPromise2 Ability11First()
        {
            return Ability3();
        }
        private IPromise2 Ability11Second()
        {
            return Ability1();
        }
        public IPromise2 Ability11()
        {
            // Sequence: Ability3, then Ability1, the aimed burst on emitter 3.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return Ability11First(); },
                () => { return Ability11Second(); },
            });
        }

        // 技能13：冲撞+弹幕攻击
        private IPromise2 Ability12First()
        {
            return Ability2();
        }
        private IPromise2 Ability12Second()
        {
            return Ability7();
        }
        public IPromise2 Ability12()
        {
            // Sequence: Ability2, then Ability7, the aimed burst on emitter 7.
            return Promise.Sequence(new Func<IPromise2>[]
            {
                () => { return Ability12First(); },
                () => { return Ability12Second(); },
            });
        }

        // 被动技能1
        public void StartupPassiveAbility0()
        {
            // Runs until the boss is dead or until StopAllCoroutines runs in OnOrganDeath or
            // TurnAbilities.
            StartCoroutine(SpawnOrbitBullets());
        }
        System.Collections.IEnumerator SpawnOrbitBullets()
        {
            while (!bossController.Dead)
            {
                // 放血量补时间
                var bloodDiffer = 1 - (bossController.Stats.Current / bossController.Stats.Max);
                // Each 10% of health lost takes one second off the interval. With 40% lost,
                // bloodDiffer is 0.4, diffValue is 4, and the wait is 10 - 4 = 6 seconds. From 70%
                // lost onward the 3-second floor applies.
                float diffValue = (bloodDiffer / 0.1f) * 1;

                float time = Mathf.Max(orbitBulletInterval - diffValue, orbitBulletMinInterval);

                yield return new WaitForSeconds(time);

                var bullet = ConfigManager.Instance.GetBulletData(16067);
                var unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bullet.Prefab, bullet.Id, UnitCmp.Team, SpineModel.Center);
                var bulletCmp = unit.GetComponent<BulletCmp>();
                // The bullet is parented to the boss while it flies out, so it moves with the
                // body.
                bulletCmp.transform.parent = transform;
                unit.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 2;

                var circleDirect = GeometryUtils.RadianToVector2(Random.Range(0f, Mathf.PI * 2));

                var collider = bulletCmp.GetComponent<Collider2D>();
                // The collider stays off while the bullet is flying out and is turned on in
                // onComplete.
                collider.enabled = false;

                bulletCmp.AdjustShadowPosition(3);
                // Target point in the boss's local space, 2 units from the model center in a
                // random direction, because DOLocalMove works in local coordinates.
                var position = (Vector2)transform.worldToLocalMatrix.MultiplyPoint3x4(SpineModel.Center) + circleDirect * 2;
                bulletCmp.transform.rotation = Quaternion.identity;
                var animTime = 1.0f;
                // Both tweens carry this component's instance ID, so DOTween.Kill(GetInstanceID())
                // in OnOrganDeath and TurnAbilities stops bullets that have not been launched yet.
                bulletCmp.transform.DORotate(new Vector3(0, 0, 270), animTime, RotateMode.FastBeyond360).SetId(GetInstanceID());
                var tweener = bulletCmp.transform.DOLocalMove(position, animTime).SetId(GetInstanceID());

                float elapsed = 0f;

                tweener.onUpdate += () =>
                {
                    elapsed += Time.deltaTime;
                    // Over the 1-second tween the shadow offset goes from 3 down to 0.75. At 0.5
                    // seconds it is about 1.88.
                    bulletCmp.AdjustShadowPosition(Mathf.Lerp(3, 0.75f, elapsed / animTime));
                };
                tweener.onComplete += () =>
                {
                    collider.enabled = true;
                    // The bullet launches along its own right vector, which the 270-degree
                    // rotation tween has just set.
                    bulletCmp.StartMoveBullet(bulletCmp.transform.right);
                    bulletCmp.AdjustShadowPosition(0.75f);

                    bulletCmp.StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, 1.5f,
                        () =>
                        {
                            // Reparents the bullet under the spawn root, so it stops following the
                            // boss.
                            bulletCmp.transform.parent = Singleton<UnitSpawnRoot>.Instance.GetRoot();
                            return false;
                        },
                        null));
                };
            }
        }

        public void StartupPassiveAbility1()
        {
            StartCoroutine(SpawnBees());
        }
        private System.Collections.IEnumerator SpawnBees()
        {
            while (!bossController.Dead)
            {
                // Each live bee adds 2 seconds less wait: with 0 bees the wait is 18 seconds and
                // with 3 bees it is 12. The floor of 6 is only reached at 6 bees, which the
                // BeeMaxLimit default of 5 does not allow.
                var time = Mathf.Max(beeSpawnInterval - (beeCount * 2), beeSpawnMinInterval);
                yield return new WaitForSeconds(time);

                // At BeeMaxLimit, the round spawns nothing and waits again.
                if (beeCount >= BeeMaxLimit)
                {
                    continue;
                }
                // The counter rises at spawn, before the creep exists, and falls only through the
                // Died handler added below.
                beeCount = beeCount + 1;

                var circleDirect = GeometryUtils.RadianToVector2(Random.Range(0f, Mathf.PI * 2));

                // Spawn point: 3 units from the model center in a random direction.
                Vector2 randomPosition = (Vector2)SpineModel.Center + (circleDirect * 3);
                // The creep is spawned into the current room's index.
                var unit = UnitSpawnMgr.Instance.SpawnCreep(10001, randomPosition, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                unit.Data.AddComponent(new AmmoStat(1));
                unit.GetComponent<DeathComponent>().Died += OnBeeDied;
            }
        }
        private void OnBeeDied(Unit2 unit)
        {
            // Keeps beeCount in step with live bees so the cap and the spawn interval stay
            // correct.
            beeCount--;
        }

        public void Move(Vector2 direction, float speedScale = 1, bool playAnimation = false)
        {
            // Sets velocity only. Unlike the timed overload, this does not touch moveCoroutine, so
            // the boss keeps moving until something else changes the velocity.
            SpineModel.Flip(direction);
            if (playAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
            }
            body.velocity = direction.normalized * MovementSpeed * speedScale;
        }
        public IPromise2 Move(float duration, Vector2 direction, float speedScale = 1, bool playAnimation = false)
        {
            var buf = new
            {
                playAnimation = playAnimation,
                promise = new Promise()
            };

            SpineModel.Flip(direction);
            if (buf.playAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
            }
            body.velocity = direction.normalized * MovementSpeed * speedScale;

            // Starting a new timed move stops the earlier timer, so the earlier move's callback
            // does not run.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
            }
            moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, duration,
                () =>
                {
                    // Idle is called with the same flag, so a move that did not switch to the move
                    // animation does not switch back to idle either.
                    Idle(buf.playAnimation);
                    buf.promise.Resolve();
                }));

            return buf.promise;
        }
        public IPromise2 MoveTo(Vector2 target, float speedScale = 1, bool playAnimation = true)
        {
            var direct = target - (Vector2)transform.position;
            // Travel time is distance / speed / scale. 24 units at speed 12 takes 2 seconds, and
            // with speedScale 2 it takes 1 second. A zero distance gives a zero time and a zero
            // velocity.
            var time = direct.magnitude / MovementSpeed / speedScale;
            return Move(time, direct, speedScale, playAnimation);
        }
        public void Idle(bool playAnimation = true)
        {
            // Stopping the timer here leaves the promise of any move still in progress unresolved
            // by that timer.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
            }
            if (playAnimation)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }
            // Velocity is zeroed whether or not the animation changes.
            body.velocity = Vector2.zero;
        }

        public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
        {
            // When the boss controller reports a phase change, it switches its own abilities for
            // that phase, with animation.
            if (bossController.Testphase())
            {
                bossController.TurnAbilities(bossController.Phase, true);
            }

            var health = bossController.Health.UnitData;
            // The organ triggers the boss's death itself when the shared health reaches zero.
            if (health.Current <= 0)
            {
                bossController.GetComponent<DeathComponent>().Die(null, null, true);
            }

            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(health, false, 0);
            }
        }

        protected override void OnOrganDeath(Unit2 unit)
        {
            Debug.Log("death");

            Singleton<SoundManager>.Instance.PlayThrottled(50010, transform.position, false);
            // Stops the orbit bullet tweens tagged with this instance ID, then every coroutine on
            // this component, including both passive spawners and the move timer.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmakuCmp.StopAll();
            // Passing false stops the body without replacing the current animation with idle.
            Idle(false);
            bossController.DropItem(transform.position);

            var deathFX = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
            deathFX.transform.position = transform.position + new Vector3(0, 2.36f);

            CameraController.Instance.Shake(0.1f, 0, 80, 4, CameraController.ShakeType.Displace);
            // This delayed second shake is started after StopAllCoroutines, so it still runs.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f,
                () =>
                {
                    CameraController.Instance.Shake(0.5f, 0, 20, 1, CameraController.ShakeType.Displace);
                }));
        }

        public override void Invincible(bool invincible)
        {
            base.Invincible(invincible);
            if (invincible)
            {
                // The shield visual follows the invincibility flag set by the base class.
                shieldCmp.EnableShield();
            }
            else
            {
                shieldCmp.DisableShield();
            }
        }


        public IPromise2 TurnAbilities(bool playAnimation = true)
        {
            var buf = new
            {
                promise = new Promise()
            };

            // The same teardown as on death: tweens, coroutines including the passive spawners,
            // danmaku, and motion.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmakuCmp.StopAll();
            Idle(false);
            Invincible(true);

            // The boss stays invincible for 4 seconds. The promise resolves when the shield drops,
            // and this coroutine survives because it starts after StopAllCoroutines.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f,
                () =>
                {
                    Invincible(false);
                    buf.promise.Resolve();
                }));

            if(playAnimation)
            {
                // The animation plays during the invincible window, right after the delay starts.
                SpineModel.PlayAnimation("wudi", true, true);
            }

            return buf.promise;
        }
    }
}

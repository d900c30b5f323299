/*
 * Drives a boss body that hides underground, comes back up and attacks, each step played through
 * Spine animation events. Most attack and movement methods return a promise that is fulfilled when
 * the animation finishes successfully, so a controller can chain them. Awake caches components and
 * parks the clipping plane. Start burrows the body silently with the shadow hidden. WakeUp then
 * builds a physics body tied to the player and emerges. The methods share state: the live silk
 * list, the spider count, the burrow flag and the single timed-move coroutine, and TurnAbilities
 * resets this state when the phase changes.
 */
using System;
using System.Collections.Generic;
using Common.Mathematics.LinearAlgebra;
using DG.Tweening;
using Geometry;
using PositionBasedDynamics.Bodies;
using PositionBasedDynamics.Collisions;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.Danmaku;
using Promises;
using UnityEngine;
using Utils;
using System.Linq;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Rebellion
{
    public class SpiderManBossBody : BossOrganController
    {
        /// <summary>
        /// The body keeps no stats of its own; every read goes to the owning boss.
        /// </summary>
        public override Health2 Stats => boss.Stats;

        public override BossController Boss
        {
            get => boss;
            // The setter casts with `as`, so assigning any controller that is not a SpiderManBoss
            // stores null.
            set => boss = value as SpiderManBoss;
        }

        /// <summary>
        /// Base speed in world units per second; every Move variant multiplies it by speedScale.
        /// </summary>
        public float MovementSpeed = 6f;

        /// <summary>
        /// Ability4 and Ability5 compare silks.Count with this only once, before the animation
        /// starts, and skip the cast when the cap is reached.
        /// </summary>
        public int MaxSilkNum = 12;

        /// <summary>
        /// Ability3 tests spiderCount &gt; MaxSpiderNum and then adds 2. With 6, casts start at
        /// counts 0, 2, 4 and 6, and the count can reach 8 before casts are refused.
        /// </summary>
        public int MaxSpiderNum = 6;

        private SpiderManBoss boss;

        private DanmakuCmp danmaku;

        private Rigidbody2D rigidBody;

        private ShieldCmp shield;

        private SilkEmitter[] silkEmitters;

        private WorldRigidBody physicsBody;

        private WorldCollisionBody collisionBody;

        private AbilityCmp abilities;

        private InputCmp input;

        /// <summary>
        /// Holds the silks created by Ability4 and Ability5; each silk's Despawned handler removes
        /// it again, so the count stays in step with the silk caps.
        /// </summary>
        private List<SilkCmp> silks = new List<SilkCmp>();

        private ClippableSpine clippableSpine;

        private GameObject shadow;

        /// <summary>
        /// Goes up by 2 when an Ability3 cast begins and down by 1 in OnSpiderDied for each spawned
        /// spider that dies.
        /// </summary>
        private int spiderCount;

        /// <summary>
        /// Burrow sets this to true when its animation ends, whether or not the animation
        /// succeeded. Only a successful Emerge sets it back to false. TurnAbilities reads it to
        /// decide whether to emerge first.
        /// </summary>
        private bool isBurrowed;

        /// <summary>
        /// Only one timed move is tracked; Move(duration, ...) and Idle stop it before anything
        /// else changes the velocity.
        /// </summary>
        private Coroutine moveCoroutine;

        protected override void Awake()
        {
            base.Awake();
            rigidBody = GetComponent<Rigidbody2D>();
            shield = GetComponent<ShieldCmp>();
            danmaku = GetComponent<DanmakuCmp>();
            abilities = GetComponent<AbilityCmp>();
            input = GetComponent<InputCmp>();
            // Requires a child named "Shadow"; without it, Find returns null and this line throws.
            shadow = transform.Find("Shadow").gameObject;
            clippableSpine = SpineModel.ModelRoot.GetComponent<ClippableSpine>();
            // Parks the clipping plane far below the model. Burrow and Emerge raise it and later
            // put it back to this same value.
            clippableSpine.plane1Position.y = -10000f;
        }

        public IPromise2 WakeUp()
        {
            // The physics body is centred on the player if one exists, otherwise on the body
            // itself. The added zero vector changes nothing.
            physicsBody = boss.PhysicsWorld.CreateRidgidBody(new Bounds((boss.PlayerUnit ? boss.PlayerUnit.transform.position : transform.position) + new Vector3(0, 0, 0), new Vector3(0.69f, 0.69f, 0.69f)), 0.34f, 1.0, 1.0);
            collisionBody = boss.PhysicsWorld.AddCollisionBody(physicsBody, true);
            if (boss.PlayerUnit)
            {
                // Ties the player to the middle particle index. OnPlayerDied detaches the same
                // index, so both must keep using ParticleCount / 2.
                physicsBody.AttachParticle(boss.PlayerUnit.transform, physicsBody.ParticleCount / 2, default(Vector3d));
                boss.PlayerUnit.GetComponent<DeathComponent>().Died += OnPlayerDied;
            }

            // Heroes that spawn later are attached to the physics body as well, in OnHeroSpawned.
            UnitSpawnMgr.Instance.HeroSpawned += OnHeroSpawned;
            // The caller's promise is Emerge's promise, so it is fulfilled only after the emerge
            // animation completes successfully.
            return Emerge(null);
        }

        protected override void Start()
        {
            base.Start();
            DamageSource = new DamageInfo(3f, 0f, false, DamageKind.Normal, true);
            // Hits on this body are applied to the shared boss health, which is also what
            // OnTakeDamage reads.
            HurtCmp.HealthComponent = boss.Health;
            silkEmitters = GetComponentsInChildren<SilkEmitter>();
            foreach (var emitter in silkEmitters)
            {
                emitter.Owner = boss;
            }

            // Burrows with no end sound and with the shadow hidden, so the boss waits underground
            // until WakeUp calls Emerge. Because Emerge plays a different animation, Start must
            // run before WakeUp is called.
            Burrow(null, true, true);
        }

        public override int AbilityCount()
        {
            // Matches the seven public abilities, Ability0 through Ability6.
            return 7;
        }

        public IPromise2 Ability0()
        {
            var promise = new Promise();
            var count = 0;
            // The first animation event only plays a wind-up sound. Each later event aims pattern
            // 0 from its centre at the player's current position and fires it; with no player, the
            // previously set direction is kept.
            SpineModel.PlayAnimationWithEvent("attack1",
                    () =>
                    {
                        if (count == 0)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56005, transform.position, false);
                            count++;
                        }
                        else
                        {
                            var player = boss.PlayerUnit;
                            if (player != null)
                            {
                                danmaku.SetDirect(0, player.transform.position - danmaku.Danmakus[0].Center.position);
                            }

                            danmaku.Play(0);
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    // When the animation reports failure, the promise is returned from here
                    // without being fulfilled, so anything chained on it does not continue. The
                    // other animation-based abilities follow the same rule.
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }


        public IPromise2 Ability1()
        {
            var promise = new Promise();
            var count = 0;
            SpineModel.PlayAnimationWithEvent("attack2",
                    () =>
                    {
                        // The first event is skipped. Each later event shows the wave effect 4
                        // units above the body and casts the sound-wave ability centred on the
                        // body.
                        if (count == 0)
                        {
                            count++;
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56003, transform.position, false);

                            var waveEffect = AssetBundleManager.GetRecycledGameObject("ability/SpiderManWaveEffect", true);
                            waveEffect.transform.position = transform.position + Vector3.up * 4;
                            waveEffect.GetComponent<BaseEffect>().Play(false, -1f);
                            var soundWave = abilities.GetAbilityByName("spiderman_sound_wave");
                            input.CastAbilityOnPosition(soundWave, transform.position);
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 Ability2()
        {
            var promise = new Promise();
            var count = 0;
            SpineModel.PlayAnimationWithEvent("attack3",
                    () =>
                    {
                        if (count == 0)
                        {
                            count++;
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56004, transform.position, false);

                            // index and angle are captured by the poll closure, so each call fires
                            // the next pattern in a new 120° sector.
                            var index = 1;
                            var angle = 2f * Mathf.PI / 3;
                            StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, 0.25f, () =>
                            {
                                // Trace: the first call has index 1 and picks a random angle in
                                // [0, 2.094) radians for pattern 1. The next call has index 2,
                                // picks from [2.094, 4.189) and fires pattern 2.
                                var direction = GeometryUtils.RadianToVector2(Random.Range((index - 1) * angle, index * angle));
                                danmaku.SetDirect(index, direction);
                                danmaku.Play(index);
                                index++;
                                return false;
                            }, 0.1f, null));
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 Ability3()
        {
            var promise = new Promise();
            // The spider count is reserved before the animation plays, so a second cast that
            // starts right away already sees the higher count.
            if (spiderCount > MaxSpiderNum)
            {
                promise.Fulfill();
                return promise;
            }

            spiderCount += 2;
            var count = 0;
            SpineModel.PlayAnimationWithEvent("attack5",
                    () =>
                    {
                        if (count == 0)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56005, transform.position, false);
                            count++;
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56014, transform.position, false);

                            for (var i = 0; i < 2; i++)
                            {
                                // Each spider gets its own random direction, but it is scaled by
                                // i. The first spider therefore spawns on the model's position and
                                // the second one unit away from it.
                                var direction = GeometryUtils.RadianToVector2(Random.Range(0f, 2 * Mathf.PI));
                                var spawnPosition = (Vector2) SpineModel.WorldPosition + direction * i;
                                var spider =
                                    UnitSpawnMgr.Instance.SpawnCreep(10016, spawnPosition, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                                spider.Data.AddComponent(new AmmoStat(1));
                                // OnSpiderDied frees the reserved slot in spiderCount when this
                                // spider dies.
                                spider.GetComponent<DeathComponent>().Died += OnSpiderDied;
                            }
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 Ability4()
        {
            var promise = new Promise();
            if (silks.Count >= MaxSilkNum)
            {
                promise.Fulfill();
                return promise;
            }

            SpineModel.PlayAnimationWithEvent("attack5",
                    () =>
                    {
                        var anchorBulletData = ConfigManager.Instance.GetBulletData(16121);
                        var hookBulletData = ConfigManager.Instance.GetBulletData(16124);
                        // count here is a float angle that is local to this event and separate
                        // from the counters in the other abilities. Each poll call picks a
                        // direction in [count, count + 120°) and then advances count, so
                        // successive silks sweep around the circle.
                        var angle = 2f * Mathf.PI / 3;
                        var count = 0f;

                        StartCoroutine(CoroutineExtensions.YieldFixedStepPoll(this, 0.5f,
                            () =>
                            {
                                var direction =
                                    GeometryUtils.RadianToVector2(Random.Range(count, count + angle));
                                count += angle;
                                var sideAngle = 90;
                                var sideDistance = 3;
                                // The two anchors start 3 units to the right and left of the body,
                                // at right angles to the direction. Both then move along the
                                // direction, which carries the silk stretched between them forward
                                // sideways-on.
                                var rightSide = Quaternion.Euler(0f, 0f, -sideAngle) * (Vector3) direction;
                                var leftSide = Quaternion.Euler(0f, 0f, sideAngle) * (Vector3) direction;
                                var rightAnchor =
                                    Singleton<UnitSpawnRoot>.Instance.SpawnUnit(anchorBulletData.Prefab, anchorBulletData.Id, UnitCmp.Team,
                                        transform.position + rightSide * sideDistance);

                                rightAnchor.Owner =
                                    UnitCmp.Controller.Data;
                                var rightAnchorBullet = rightAnchor.GetComponent<BulletCmp>();
                                rightAnchor.GetComponent<BulletCmp>().StartMoveBullet((Vector3) direction);
                                rightAnchorBullet.AdjustShadowPosition(0f);
                                var leftAnchor = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(anchorBulletData.Prefab, anchorBulletData.Id, UnitCmp.Team,
                                    transform.position + leftSide * sideDistance);

                                leftAnchor.Owner =
                                    UnitCmp.Controller.Data;
                                var leftAnchorBullet = leftAnchor.GetComponent<BulletCmp>();
                                leftAnchor.GetComponent<BulletCmp>().StartMoveBullet((Vector3) direction);
                                leftAnchorBullet.AdjustShadowPosition(0f);
                                // Only the first emitter is used here, so at least one SilkEmitter
                                // child must exist.
                                SilkCmp silk = silkEmitters[0].Stick(rightAnchorBullet.transform,
                                    leftAnchorBullet.transform, 20f);
                                // The silk sticks to the boss collision body. On despawn it
                                // releases that target and leaves the silks list, keeping the
                                // MaxSilkNum check accurate.
                                silk.SetStickTarget(collisionBody);
                                silk.Despawned += silkCmp =>
                                {
                                    silkCmp.RemoveStickTarget(collisionBody);
                                    silks.Remove(silkCmp);
                                };
                                Singleton<SoundManager>.Instance.PlayThrottled(56015, transform.position, false);

                                // A hook bullet goes on every second particle, skipping two at
                                // each end. For example, with 10 particles hooks sit at 2, 4 and
                                // 6. Each hook moves with the anchors and is bound to its particle
                                // index.
                                for (var i = 2; i < silk.ParticleCount - 2; i += 2)
                                {
                                    var hookUnit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(hookBulletData.Prefab, hookBulletData.Id, UnitCmp.Team,
                                        silk.ParticlePosition(i));

                                    hookUnit.Owner =
                                        UnitCmp.Controller.Data;
                                    var hookBullet = hookUnit.GetComponent<BulletCmp>();
                                    hookUnit.GetComponent<BulletCmp>().StartMoveBullet((Vector3) direction);
                                    hookBullet.AdjustShadowPosition(0f);
                                    silk.HookBullet(hookBullet, i);
                                }

                                // One handler serves both anchors. When either anchor dies, only
                                // that anchor's transform is unmarked on the silk.
                                Action<Unit2> onDeath = (anchorUnit) =>
                                {
                                    silk.RemoveTransformMark(anchorUnit.GetController().transform, -1);
                                };
                                rightAnchorBullet.GetComponent<DeathComponent>().Died +=
                                    onDeath;
                                leftAnchorBullet.GetComponent<DeathComponent>().Died +=
                                    onDeath;
                                silks.Add(silk);
                                return false;
                            }, 0.2f, null));
                        }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 Ability5()
        {
            var promise = new Promise();
            if (silks.Count >= MaxSilkNum)
            {
                promise.Fulfill();
                return promise;
            }

            var count = 0;
            SpineModel.PlayAnimationWithEvent("attack6",
                    () =>
                    {
                        if (count == 0)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56005, transform.position, false);
                            count++;
                        }
                        else
                        {
                            var player = boss.PlayerUnit;
                            // Without a player, the animation still plays but no silk is fired and
                            // no sound plays.
                            if (player)
                            {
                                Singleton<SoundManager>.Instance.PlayThrottled(56001, transform.position, false);
                                for (int i = 0; i < silkEmitters.Length; i++)
                                {
                                    var emitter = silkEmitters[i];
                                    var right = emitter.transform.right;
                                    // Forcing z to -0.5 before normalizing tilts the launch. For
                                    // right (1, 0, 0) the vector becomes (1, 0, -0.5), length
                                    // about 1.118, giving a velocity of about (17.89, 0, -8.94).
                                    right.z = -0.5f;
                                    var initVelocity = right.normalized * 20f;
                                    // Each emitter fires one silk, so one cast adds
                                    // silkEmitters.Length entries to silks and can pass
                                    // MaxSilkNum.
                                    var silk = emitter.Fire(initVelocity, 20f);
                                    silk.SetStickTarget(collisionBody);
                                    silk.Despawned += silkCmp =>
                                    {
                                        silkCmp.RemoveStickTarget(collisionBody);
                                        silks.Remove(silkCmp);
                                    };
                                    silks.Add(silk);
                                }
                            }
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        private IPromise2 Burrow(Action onBurrowed, bool silent, bool hideShadow = false)
        {
            var promise = new Promise();
            // The clipping plane is put 0.68 below the feet before the dig animation starts.
            clippableSpine.plane1Position.y = transform.position.y - 0.68f;
            clippableSpine.UpdateMaterial();
            var count = 0;

            SpineModel.PlayAnimationWithEvent("attack71",
                    () =>
                    {
                        // The first event raises the plane to the feet and runs onBurrowed. Any
                        // later event only plays another sound.
                        if (count == 0)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56009, transform.position, false);
                            clippableSpine.plane1Position.y = transform.position.y;
                            clippableSpine.UpdateMaterial();
                            onBurrowed?.Invoke();
                            count++;
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56006, transform.position, false);
                        }
                    }, true, 1f, true).AndThen(b =>
                {
                    // This is set before the success check, so a failed dig still counts as
                    // burrowed.
                    isBurrowed = true;
                    if (b)
                    {
                        if (!silent)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56008, transform.position, false);
                        }

                        // The collider stays off while underground; only Emerge turns it back on.
                        SpineModel.EnableBodyCollider(false);
                        if (hideShadow)
                        {
                            shadow.SetActive(false);
                        }

                        promise.Fulfill();
                    }
                    else
                    {
                        // On failure the clipping plane is parked again and the promise is not
                        // fulfilled.
                        clippableSpine.plane1Position.y = -10000f;
                        clippableSpine.UpdateMaterial();
                    }
                });
            return promise;
        }

        private IPromise2 Emerge(Action onEmerged)
        {
            var promise = new Promise();
            // Every event of the emerge animation runs the whole callback: sound, shake, shadow
            // on, collider on and onEmerged. So onEmerged runs once per event.
            clippableSpine.plane1Position.y = transform.position.y - 0.68f;
            clippableSpine.UpdateMaterial();
            SpineModel.PlayAnimationWithEvent("attack72",
                    () =>
                    {
                        Singleton<SoundManager>.Instance.PlayThrottled(56007, transform.position, false);

                        CameraController.Instance.Shake(2f, 0, 2f, 0.2f, CameraController.ShakeType.Rotation);

                        shadow.SetActive(true);
                        SpineModel.EnableBodyCollider(true);
                        onEmerged?.Invoke();
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    // The plane is parked whether or not the animation succeeded. The burrow flag
                    // is cleared only on success.
                    clippableSpine.plane1Position.y = -10000f;
                    clippableSpine.UpdateMaterial();
                    if (!b)
                    {
                        return;
                    }

                    isBurrowed = false;
                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 Ability6()
        {
            var promise = new Promise();
            // Unlike Start, this burrow plays its end sound and keeps the shadow visible.
            Burrow(null, false).WhenResolved(() =>
            {
                var rect = boss.MoveSpace;
                // MoveSpace is stored relative to the boss. Only its corner position is converted
                // to world space; its size is used as it is.
                rect.position = boss.transform.localToWorldMatrix.MultiplyPoint3x4(rect.position);
                // Raising the plane to the top of the move area clips the model for the whole trip
                // underground.
                clippableSpine.plane1Position.y = rect.yMax;
                clippableSpine.UpdateMaterial();
                Vector2 targetPos;
                if (boss.PlayerUnit)
                {
                    targetPos = boss.PlayerUnit.transform.position;
                    // A player outside the area is replaced by the first point where the line from
                    // the body to the player crosses the area's edge. If the line crosses no edge,
                    // the body stays where it is.
                    if (!rect.Contains(targetPos))
                    {
                        int hitCount = GeometryUtil.IntersectRect(rect,
                            new LineSegment(transform.position, targetPos),
                            out var hits);
                        if (hitCount > 0)
                        {
                            targetPos = hits[0];
                        }
                        else
                        {
                            targetPos = transform.position;
                        }
                    }
                }
                else
                {
                    targetPos = new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax),
                        UnityEngine.Random.Range(rect.yMin, rect.yMax));
                }

                // The trip runs at 5 times the base speed with no move animation. Emerge starts
                // only after the timed move fulfills its promise.
                MoveTo(targetPos, 5f, false).WhenResolved(() =>
                {
                    Emerge(() =>
                    {
                        var magma = abilities.GetAbilityByName("spiderman_magma");
                        input.CastAbilityOnPosition(magma, transform.position);
                        var strikeBulletData = ConfigManager.Instance.GetBulletData(16122);
                        // Strike timing example: with a bullet Life of 2, the first strike flies
                        // for 1.1 and lives 1.2, and the second flies for 1.2 and lives 1.3. Each
                        // later strike is 0.1 longer in both.
                        var minTime = strikeBulletData.Life * 0.6f;
                        var strikeCount = 0;
                        // ShotTarget is polled with a 0.05 delay and returns true after the sixth
                        // strike, which ends the volley.
                        StartCoroutine(CoroutineExtensions.YieldWaitUntilThenDelay(this, ShotTarget, 0.05f, null));

                        bool ShotTarget()
                        {
                            var toTarget =new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax),
                                UnityEngine.Random.Range(rect.yMin, rect.yMax)) - (Vector2)transform.position;
                            var strikeUnit =
                                Singleton<UnitSpawnRoot>.Instance.SpawnUnit(
                                    strikeBulletData.Prefab, strikeBulletData.Id,
                                    UnitCmp.Team,
                                    transform.position);
                            strikeUnit.Owner = UnitCmp.Controller.Data;
                            var strike = strikeUnit.GetComponent<BulletCmp>();
                            var move = strike.MoveBehaviour as ParabolaMove;
                            Singleton<SoundManager>.Instance.PlayThrottled(56011, transform.position, false);
                            // Each strike lands on a random point in the area, and on landing it
                            // shakes the camera and casts magma where it came down.
                            move.Move(toTarget.normalized, toTarget.magnitude, minTime-0.1f, landedMove =>
                            {
                                Singleton<SoundManager>.Instance.PlayThrottled(56013, transform.position, false);
                                CameraController.Instance.Shake(0.1f, 0, 2f, 0.2f,
                                    CameraController.ShakeType.Displace);
                                input.CastAbilityOnPosition(magma, landedMove.transform.position);
                            });
                            strike.SetLife(minTime);
                            strike.StartLife();
                            strike.AdjustShadowPosition(0.1f);
                            minTime += 0.1f;
                            return ++strikeCount >= 6;
                        }
                    }).AndThen(() => promise.Fulfill());
                });
            });

            return promise;
        }

        public void Move(Vector2 direction, float speedScale = 1f, bool playAnimation = false)
        {
            // Velocity is set directly and never stopped here; it holds until Idle or another Move
            // runs. A zero direction normalizes to zero, so the body stops.
            SpineModel.Flip(direction);
            if (playAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
            }

            rigidBody.velocity = direction.normalized * MovementSpeed * speedScale;
        }

        public IPromise2 Move(float duration, Vector2 direction, float speedScale = 1f,
            bool playAnimation = false)
        {
            var promise = new Promise();
            SpineModel.Flip(direction);
            if (playAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
            }

            rigidBody.velocity = direction.normalized * MovementSpeed * speedScale;
            // Stopping the previous timed move also skips its Idle and its Fulfill, so that
            // earlier promise is never fulfilled.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
            }

            moveCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(
                this,
                duration,
                () =>
                {
                    // Uses the same flag as the move: an animated move ends on the idle animation,
                    // and a silent one only stops.
                    Idle(playAnimation);
                    promise.Fulfill();
                }));
            return promise;
        }

        public IPromise2 MoveTo(Vector2 target, float speedScale = 1f, bool playAnimation = true)
        {
            var offset = target - (Vector2) transform.position;
            // The duration makes the move end at the target. Example: 15 units at speed 6 and
            // scale 5 gives 15 / 6 / 5 = 0.5 s at 30 units per second.
            var duration = offset.magnitude / MovementSpeed / speedScale;
            return Move(duration, offset, speedScale, playAnimation);
        }

        protected override void OnOrganDeath(Unit2 unit)
        {
            Debug.Log("death");
            // Tweens are killed by this instance's ID. All coroutines are stopped, which also ends
            // timed moves and strike volleys, before the death effects start.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmaku.StopAll();
            Idle(false);
            boss.DropItem(transform.position);
            var deathEffect = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
            deathEffect.transform.position = transform.position + new Vector3(0f, 1.36f);
            CameraController.Instance.Shake(0.1f, 0f, 80f, 4f, CameraController.ShakeType.Displace);
            // A second, shorter shake plays 4 seconds after the first, long one.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f, delegate
            {
                CameraController.Instance.Shake(0.5f, 0f, 20f, 1f, CameraController.ShakeType.Displace);
            }));
        }

        public void Idle(bool playAnimation = true)
        {
            // The tracked move is stopped, so its delayed Idle and fulfill will not run later.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
            }

            if (playAnimation)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }

            rigidBody.velocity = Vector2.zero;
        }

        private void OnPlayerDied(Unit2 unit)
        {
            // This undoes the call made in WakeUp and OnHeroSpawned, using the same transform and
            // half of ParticleCount.
            physicsBody.DetachParticle(unit.GetController().transform, physicsBody.ParticleCount / 2);
        }

        private void OnHeroSpawned(Unit2 unit)
        {
            // A new hero is attached at the same middle particle, and its death is routed to
            // OnHeroDied, which detaches that index.
            physicsBody.AttachParticle(unit.GetController().transform, physicsBody.ParticleCount / 2, default(Vector3d));
            unit.GetSceneComponent<DeathComponent>().Died += OnHeroDied;
        }

        private void OnHeroDied(Unit2 unit)
        {
            physicsBody.DetachParticle(unit.GetController().transform, physicsBody.ParticleCount / 2);
        }

        private void OnSpiderDied(Unit2 unit)
        {
            // This opens a slot for Ability3's spider cap.
            spiderCount--;
        }

        public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
        {
            // Whenever boss.Testphase() returns true, the boss switches abilities for its current
            // Phase with animation, before the death check runs.
            if (boss.Testphase())
            {
                boss.TurnAbilities(boss.Phase, true);
            }

            var health = boss.Health.UnitData;
            // Death is triggered from here when the shared health drops to zero or below.
            if (health.Current <= 0)
            {
                boss.GetComponent<DeathComponent>().Die(null, null, true);
            }

            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(health, false, 0);
            }
        }

        public override void Invincible(bool invincible)
        {
            // The base state changes first; the shield only follows it.
            base.Invincible(invincible);
            if (invincible)
            {
                shield.EnableShield();
            }
            else
            {
                shield.DisableShield();
            }
        }


        /// <summary>
        /// A parameterless wrapper so TurnAbilities can end invincibility from a delayed coroutine.
        /// </summary>
        private void EndInvincible()
        {
            Invincible(false);
        }

        /// <summary>
        /// EmergeStep and InvincibleSlamStep are parameterless IPromise2 factories, in the form
        /// Promise.InSequence takes.
        /// </summary>
        private IPromise2 EmergeStep()
        {
            return Emerge(null);
        }

        private IPromise2 InvincibleSlamStep()
        {
            return InvincibleSlam();
        }

        public IPromise2 InvincibleSlam()
        {
            var promise = new Promise();
            var count = 0;
            // Works like Ability1 but plays "wudi": the first event is skipped, and later events
            // show the wave and cast the sound wave.
            SpineModel.PlayAnimationWithEvent("wudi",
                    () =>
                    {
                        if (count == 0)
                        {
                            count++;
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(56003, transform.position, false);

                            var waveEffect = AssetBundleManager.GetRecycledGameObject("ability/SpiderManWaveEffect", true);
                            waveEffect.transform.position = transform.position + Vector3.up * 4;
                            waveEffect.GetComponent<BaseEffect>().Play(false, -1f);
                            var soundWave = abilities.GetAbilityByName("spiderman_sound_wave");
                            input.CastAbilityOnPosition(soundWave, transform.position);
                        }
                    }, true, 1f, true)
                .AndThen(b =>
                {
                    if (!b) { return; }

                    promise.Fulfill();
                });
            return promise;
        }

        public IPromise2 TurnAbilities(int phase, bool playAnimation = true)
        {
            // Stopping every coroutine also cancels any earlier EndInvincible delay, so each phase
            // change starts a fresh 4-second invincibility window.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmaku.StopAll();
            switch (phase)
            {
                case 0:
                    // Each higher phase plays animations faster. A phase outside 0 to 3 leaves the
                    // current time scale unchanged.
                    SpineModel.SetTimeScale(1f);
                    break;
                case 1:
                    SpineModel.SetTimeScale(1.2f);
                    break;
                case 2:
                    SpineModel.SetTimeScale(1.4f);
                    break;
                case 3:
                    SpineModel.SetTimeScale(1.7f);
                    break;
            }

            Idle(false);
            Invincible(true);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f, EndInvincible));
            if (playAnimation)
            {
                // A burrowed body emerges first and then slams, in that order. Without animation,
                // an already-resolved promise is returned at once.
                return isBurrowed
                    ? Promise.InSequence(new Func<IPromise2>[] { EmergeStep, InvincibleSlamStep })
                    : InvincibleSlam();
            }

            return Promise.AlreadyResolved();
        }
    }
}

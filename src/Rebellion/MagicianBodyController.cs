/*
 * Drives the magician boss's body. It moves the unit through its Rigidbody2D, plays Spine
 * animations and fires weapon, danmaku and orbiting-knife attacks for six abilities, and each
 * ability returns a promise that callers chain on. Abilities build on private helpers by chaining
 * their promises: ChasePlayer, MoveToTargetPosition and Blink handle movement, and FireGhostKnife
 * plays a danmaku pattern. Health, phase, the player reference and the anchor positions come from
 * the MagicianController assigned through Boss, and damage handled here can move that controller
 * to its next phase. Ability1 only spins knives after Wakeup has run CreateMagicKnife, because
 * that is the only place ghostKnife is assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Geometry;
using Promises;
using UnityEngine;
using Rebellion.Danmaku;
using Rebellion.Item;
using Rebellion.AssetBundles;

namespace Rebellion
{
    [RequireComponent(typeof(WeaponCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    [RequireComponent(typeof(InputCmp))]
    public class MagicianBodyController : BossOrganController
    {
        /// <summary>
        /// Movement is done by setting this body's velocity directly; Move and Idle are the main
        /// writers, and the movement helpers zero it when they stop.
        /// </summary>
        Rigidbody2D rigidbody2d;
        WeaponCmp weaponCmp;
        AbilityCmp abilityCmp;
        InputCmp inputCmp;
        MagicianController magicianController;
        DanmakuCmp danmakuCmp;
        ShieldCmp shield;
        /// <summary>
        /// Muzzle transform found in Awake under Model/Bullet; Ability5 aims danmaku pattern 1 from
        /// its position toward the player.
        /// </summary>
        Transform Gun;
        Vector2[] dir;
        /// <summary>
        /// Orbiting knife ring created or reused by CreateMagicKnife; it stays null until Wakeup
        /// finishes, and Ability1 checks for that.
        /// </summary>
        GhostKnife ghostKnife;

        public float MovementSpeed = 4.0f;
        public float AttackRange = 2.8f;

        /// <summary>
        /// Resting orbit radius of the knife ring; Ability1 tweens out from it and back to it.
        /// </summary>
        float radius = 2;

        /// <summary>
        /// The setter casts with "as", so assigning a BossController that is not a
        /// MagicianController leaves magicianController null, and most members here would then
        /// fail.
        /// </summary>
        public override BossController Boss
        {
            get => magicianController;
            set => magicianController = value as MagicianController;
        }

        public override Health2 Stats
        {
            // Stats are not kept on the organ; they are read through the owning magician
            // controller.
            get => magicianController.Stats;
        }

        #region --MonoBehaviour--
        protected override void Awake()
        {
            base.Awake();
            // "Model" must exist as a direct child, because Gun is looked up under it and a
            // missing child would throw on model.Find.
            var model = transform.Find("Model");
            rigidbody2d = GetComponent<Rigidbody2D>();
            weaponCmp = GetComponent<WeaponCmp>();
            abilityCmp = GetComponent<AbilityCmp>();
            inputCmp = GetComponent<InputCmp>();
            shield = GetComponent<ShieldCmp>();
            Gun = model.Find("Bullet");
        }

        protected override void Start()
        {
            base.Start();
            SpineModel.PlayAnimation("idle", true, true);

            // Sets the damage this organ deals as a DamageInfo with an amount of 4 and the Normal
            // kind.
            DamageSource = new DamageInfo(4f, 0f, false, DamageKind.Normal, true);
            // Points the hurt component at the controller's health so hits on this body lower the
            // boss's shared health pool.
            HurtCmp.HealthComponent = magicianController.Health;
            var damage = new Damage2(4.0f);
            UnitCmp.Controller.Data.AddComponent(damage);
            UnitCmp.Controller.Data.AddComponent(new SecondaryStats(0));
            var weaponController = GetComponentInChildren<WeaponController>();
            // The creep weapon is built from config data, equipped in slot 0, and bound to this
            // unit's data; Ability0 fires it through weaponCmp.Attack(0).
            var weaponData = ConfigManager.Instance.GetCreepWeaponData(15080);
            var weapon = weaponCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);
            weaponController.Init(weapon, UnitCmp.Controller.Data);
            weaponController.GetComponent<FireCmp>().GunpointHeight = 1.71f;
            weaponCmp.EquipWeapon(weapon, 0);
            // danmakuCmp is fetched here rather than in Awake, so any danmaku ability called
            // before Start would find it null.
            danmakuCmp = GetComponent<DanmakuCmp>();
        }

        public override int AbilityCount()
        {
            // Matches the six public abilities Ability0 through Ability5.
            return 6;
        }

        /// <summary>
        /// 释放幻影
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability0()
        {
            var promise = new Promise();
            var target = Boss.PlayerUnit;
            if (target)
                SpineModel.Flip(target.transform.position - transform.position);
            Singleton<SoundManager>.Instance.PlayThrottled(51007, transform.position, false);
            SpineModel.PlayAnimationWithEvent("attack2", () =>
            {
                // The weapon fires on the animation event, not when the animation starts, so the
                // shot lines up with the attack frame.
                weaponCmp.Attack(0);
            }, false, 1f, true)
            .Then(b =>
            {
                // Resolves whatever the animation's completion flag is, so the ability always
                // finishes when the animation ends.
                promise.Resolve();
            });
            return promise;
        }

        /// <summary>
        /// 靠近玩家,扩张旋刀
        /// </summary>
        public IPromise2 Ability1()
        {
            var promise = new Promise();
            ChasePlayer()
            .Then(() =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(51011, transform.position, false);
                SpineModel.PlayAnimationWithEvent("attack4", () =>
                {
                    if (ghostKnife != null)
                    {
                        // The tween works on a local copy of the radius so the resting radius
                        // field stays untouched; each update pushes the value into the ring.
                        var knifeRadius = radius;
                        // Expands the ring from radius to 10 over 2 seconds; with radius 2 that
                        // widens the orbit fivefold before the shrink tween takes it back over
                        // another 2 seconds.
                        var expand = DOTween.To(() => knifeRadius, value => knifeRadius = value, 10, 2);
                        expand.onUpdate += () =>
                        {
                            ghostKnife.SetRadius(knifeRadius);
                            if (Boss.Dead)
                            {
                                expand.Kill();
                            }
                        };
                        var shrink = DOTween.To(() => knifeRadius, value => knifeRadius = value, radius, 2);
                        shrink.onUpdate += () =>
                        {
                            ghostKnife.SetRadius(knifeRadius);
                            if (Boss.Dead)
                            {
                                expand.Kill();
                            }
                        };
                        ghostKnife.RotationSpeed = 300;
                        // Appending both tweens plays the expand and the shrink one after the
                        // other, so the whole spin lasts about 4 seconds before onComplete
                        // resolves.
                        var sequence = DOTween.Sequence();
                        sequence.Append(expand);
                        sequence.Append(shrink);
                        sequence.onComplete += () =>
                        {
                            promise.Resolve();
                            // Turns invincibility off when the spin ends, which also disables the
                            // shield through the override at the end of the class.
                            Invincible(false);
                            ghostKnife.RotationSpeed = 300;
                        };
                    }
                },
                    true, 1f, true).Then((bool b) =>
                    {
                        Idle();
                        // When the animation did not complete, or there is no ring to spin, the
                        // promise is resolved here, because the sequence's onComplete never runs
                        // in that case.
                        if (!b || ghostKnife == null)
                        {
                            promise.Resolve();
                            if (ghostKnife != null)
                                ghostKnife.RotationSpeed = 300;
                        }
                    });
            });
            return promise;
        }

        /// <summary>
        /// 调整移动至指定位置
        /// </summary>
        /// <returns></returns>
        IPromise2 Blink(Vector2 pos)
        {
            var promise = new Promise();
            //闪避前摇特效
            Singleton<SoundManager>.Instance.PlayThrottled(51002, transform.position, false);
            // Blink plays in three steps: the shan1 wind-up, a 0.2 second delay, then a teleport
            // and the shan2 recovery.
            SpineModel.PlayAnimation("shan1", false, true).Then(isDone =>
            {

                // If shan1 does not complete, the method returns without resolving the promise, so
                // a chain waiting on Blink (such as Ability4's sequence) stops there.
                if (!isDone)
                    return;
                //闪避特效
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.2f, () =>
                {
                    //移动
                    transform.localPosition = pos;
                    // The position is set directly instead of moved, so no velocity or collision
                    // carries the body there.
                    Singleton<SoundManager>.Instance.PlayThrottled(51003, transform.position, false);
                    SpineModel.PlayAnimation("shan2", false, true)
                    .Then((ok) =>
                    {
                        if (!ok)
                            return;
                        Idle();
                        promise.Resolve();
                    });
                }));
            });
            return promise;
        }

        /// <summary>
        /// Plays the given danmaku pattern with a sound and returns a promise that is already
        /// resolved, so in a promise sequence the next step starts at once.
        /// </summary>
        IPromise2 FireGhostKnife(int index)
        {
            var promise = new Promise();
            Singleton<SoundManager>.Instance.PlayThrottled(51006, transform.position, false);
            danmakuCmp.Play(index);
            promise.Resolve();
            return promise;
        }

        /// <summary>
        /// 移动射击
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability2()
        {
            var promise = new Promise();

            //当玩家存在时
            if (magicianController.PlayerUnit == null)
            {
                // With no player, the ability finishes at once without moving.
                promise.Resolve();
                return promise;
            }

            // idx and pos are paired by index, so the chosen anchor decides the pattern: choice 1
            // moves to position2 and fires pattern 3.
            var idx = new int[4] { 2, 3, 4, 5 };
            var pos = new Vector2[4] { magicianController.position3, magicianController.position2, magicianController.position4, magicianController.position5 };
            // The integer overload of Random.Range excludes the upper bound, so choice is 0 to 3
            // and always indexes both arrays.
            var choice = UnityEngine.Random.Range(0, 4);

            MoveToTargetPosition(pos[choice], true)
                .Then(() =>
                {
                    SpineModel
                    .PlayAnimationWithEvent("attack6", () =>
                    {
                        FireGhostKnife(idx[choice]);
                        // Resolves on the fire event rather than when attack6 ends, so the next
                        // ability can start while the animation is still playing.
                        promise.Resolve();
                    }, true, 1f, true);
                });

            return promise;
        }

        /// <summary>
        /// 靠近玩家释放弹幕
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability3()
        {
            var promise = new Promise();
            ChasePlayer().Then(() =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(51008, transform.position, false);
                SpineModel.PlayAnimationWithEvent("attack5", () =>
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(51010, transform.position, false);
                    // Pattern 0 is fired on the animation event; the promise only resolves after
                    // attack5 ends.
                    danmakuCmp.Play(0);
                }, false, 1f, true)
                .Then((bool b) =>
                {
                    promise.Resolve();
                });
            });
            return promise;
        }

        /// <summary>
        /// 瞬移自保幻刃连发
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability4()
        {
            var promise = new Promise();
            var idx = new int[4] { 2, 3, 4, 5 };
            // Each anchor gets a random offset of 0 to 1 along one axis from Random.value, so
            // repeated casts do not land on exactly the same spots.
            var pos = new Vector2[4] { magicianController.position3 + new Vector2(UnityEngine.Random.value, 0),
            magicianController.position2 + new Vector2(0, UnityEngine.Random.value),
            magicianController.position4 + new Vector2(0, UnityEngine.Random.value),
            magicianController.position5 + new Vector2(UnityEngine.Random.value, 0) };

            // The steps run one after another, each waiting for the last: position3 with pattern
            // 2, position5 with pattern 5, position2 with pattern 3, then position4 with pattern
            // 4.
            Promise
            .Sequence(
             () => Blink(pos[0]),
             () => FireGhostKnife(idx[0]),
             () => Blink(pos[3]),
             () => FireGhostKnife(idx[3]),
             () => Blink(pos[1]),
             () => FireGhostKnife(idx[1]),
             () => Blink(pos[2]),
             () => FireGhostKnife(idx[2])
             )
            .Then(() =>
            {
                Idle();
                promise.Resolve();
            });

            return promise;
        }

        /// <summary>
        /// 瞬移后释放弹幕
        /// </summary>
        public IPromise2 Ability5()
        {

            var promise = new Promise();
            // Counts the animation events of attack3, so each event can choose a different attack.
            var idx = 0;
            // The integer Random.Range gives each axis an offset from -5 to 4, so the blink lands
            // in a square around position1 that reaches one unit farther on the negative side.
            var pos = magicianController.position1 + new Vector2(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5));
            Blink(pos)
            .Then(() =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(51008, transform.position, false);
                SpineModel.PlayAnimationWithEvent("attack3", () =>
                {
                    // The first attack3 event fires pattern 0; every later event aims pattern 1
                    // from the Gun muzzle at the player's current position.
                    if (idx == 0)
                    {
                        Singleton<SoundManager>.Instance.PlayThrottled(51010, transform.position, false);
                        danmakuCmp.Play(0);
                    }
                    else
                    {
                        var target = magicianController.PlayerUnit;
                        if (target)
                        {
                            Singleton<SoundManager>.Instance.PlayThrottled(51005, transform.position, false);
                            var targetPos = target.transform.position;
                            var gunPosition = Gun.position;
                            var direction = targetPos - gunPosition;
                            // The direction is worked out when the event fires, so it follows the
                            // player's position at that moment instead of at cast time.
                            danmakuCmp.SetDirect(1, direction);
                            danmakuCmp.Play(1);
                        }
                    }
                    idx++;

                }, false, 1f, true)
                .Then((bool b) =>
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(51012, transform.position, false);
                    promise.Resolve();
                });
            });
            return promise;
        }

        /// <summary>
        /// 靠近玩家到攻击距离
        /// </summary>
        /// <returns></returns>
        IPromise2 ChasePlayer()
        {
            var promise = new Promise();
            var moveSpeedAni = true;
            // Shifts the move space by the controller's world position so Contains can be tested
            // against world points such as the player's bounds.
            var moveSpace = magicianController.MoveSpace;
            moveSpace.position += (Vector2)magicianController.transform.position;

            // Arrival counts when both axes are within 0.3, a box test, unlike the 0.1 length test
            // used by the other movement helpers.
            Func<Vector2, bool> approach = offset =>
            {
                if (Mathf.Abs(offset.x) < 0.3f && Mathf.Abs(offset.y) < 0.3f)
                {
                    Idle();
                    return true;
                }
                Move(offset, 1, moveSpeedAni);
                return false;
            };

            // Returns true when chasing should stop, whether the body arrived, the boss died or
            // there is no reachable target; false means keep moving.
            ConditionDelegate checkIfNotReachCall = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }

                var target = Boss.PlayerUnit;
                if (target)
                {
                    // Two standing spots are picked beside the player's bounds. For center x 10,
                    // width 2 and AttackRange 2.8, left is x 6.2 and right is x 13.8.
                    var bounds = GeometryUtil.ToRect(target.GetComponent<ModelCmp>().RootBounds);
                    var left = bounds.center;
                    left.x -= bounds.width / 2f + AttackRange;
                    var right = bounds.center;
                    right.x += bounds.width / 2f + AttackRange;
                    var toLeft = left - (Vector2)transform.position;
                    var toRight = right - (Vector2)transform.position;
                    var leftDistance = toLeft.sqrMagnitude;
                    var rightDistance = toRight.sqrMagnitude;
                    var leftInside = moveSpace.Contains(left);
                    var rightInside = moveSpace.Contains(right);
                    // The nearer side is preferred when it lies inside the move space; otherwise
                    // any side that is inside is used, and when neither is, the chase stops idle.
                    if (leftDistance < rightDistance && leftInside)
                        return approach(toLeft);
                    if (leftDistance >= rightDistance && rightInside)
                        return approach(toRight);
                    if (leftInside)
                        return approach(toLeft);
                    if (rightInside)
                        return approach(toRight);
                }

                Idle();
                return true;
            };

            // The check is called once now so movement starts this frame; YieldWaitUntil then
            // receives the same condition, and its callback resolves the promise.
            checkIfNotReachCall.Invoke();
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, checkIfNotReachCall, () =>
            {
                promise.Resolve();
            }));

            return promise;
        }

        /// <summary>
        /// 朝目标位置靠近技能
        /// </summary>
        /// <returns></returns>
        IPromise2 MoveToTarget()
        {
            var promise = new Promise();
            var moveSpeedAni = true;

            ConditionDelegate checkIfNotReachCall = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }
                if (Boss.PlayerUnit)
                {
                    // Compares against position1 in local space, because localPosition is what
                    // Blink and MoveToTargetPosition also set and read.
                    Vector2 offset = magicianController.position1 - (Vector2)(this.transform.localPosition);
                    if (offset.magnitude <= 0.1f)
                    {
                        Idle();
                        return true;
                    }
                    Move(offset, 1, moveSpeedAni);
                    return false;
                }
                Idle();
                return true;
            };

            checkIfNotReachCall.Invoke();
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, checkIfNotReachCall, () =>
            {
                promise.Resolve();
            }));

            return promise;
        }

        /// <summary>
        /// 移动到目标点
        /// </summary>
        /// <param name="targetPos"></param>
        /// <returns></returns>
        IPromise2 MoveToTargetPosition(Vector2 targetPos, bool moveSpeedAni = true)
        {
            var promise = new Promise();
            ConditionDelegate checkIfNotReachCall = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }

                var target = Boss.PlayerUnit;
                if (target)
                {
                    // targetPos is treated as a local position, matching the anchor values from
                    // the controller.
                    Vector2 current = transform.localPosition;
                    var offset = targetPos - current;
                    if (offset.magnitude <= 0.1f)
                    {
                        // The idle animation only plays when moveSpeedAni is set, but velocity is
                        // zeroed either way so the body stops exactly at arrival.
                        if (moveSpeedAni)
                        {
                            Idle();
                        }
                        rigidbody2d.velocity = Vector2.zero;
                        return true;
                    }

                    Move(offset, 1, moveSpeedAni);
                    return false;
                }

                Idle();
                return true;
            };

            checkIfNotReachCall.Invoke();
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, checkIfNotReachCall, () =>
                {
                    promise.Resolve();
                }));

            return promise;
        }

        /// <summary>
        /// 移动
        /// </summary>
        public void Move(Vector2 dir, float speedMul = 1, bool moveSpeedAni = false)
        {
            SpineModel.Flip(dir);
            // While Data.IsActive is true, the body turns toward dir but does not move, and the
            // move animation is not started.
            if (moveSpeedAni && !Unit.Controller.Data.IsActive)
                SpineModel.PlayAnimation("move", true, true);
            if (!Unit.Controller.Data.IsActive)
                rigidbody2d.velocity = dir.normalized * MovementSpeed * speedMul;
            else
                rigidbody2d.velocity = Vector2.zero;
        }

        public void Idle(bool idleAni = true)
        {
            if (idleAni && !Unit.Controller.Data.IsActive)
                SpineModel.PlayAnimation("idle", true, true);
            // Velocity is always zeroed, even when IsActive blocks the idle animation.
            rigidbody2d.velocity = Vector2.zero;
        }
        #endregion


        /// <summary>
        /// 唤醒
        /// </summary>
        public IPromise2 Wakeup()
        {
            var promise = new Promise();
            SpineModel.PlayAnimationWithEvent("attack1", () =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(51010, transform.position, false);
            }, false, 1f, true)
            .Then((done) =>
            {
                // The knife ring is created after attack1 finishes, and whether it completed does
                // not matter; this is what lets Ability1 spin knives later.
                CreateMagicKnife();
                Idle();
                promise.Resolve();
            });
            return promise;
        }

        void CreateMagicKnife()
        {
            try
            {
                var owner = Boss.Unit.Controller.Data;
                owner.GetSceneComponent<ModelCmp>();
                // Spawns count knives, 2 here, each dealing damage 2, at the model center and
                // owned by the boss unit's data and team.
                var count = 2;
                var damage = 2;
                var bulletID = 16066;
                var data = ConfigManager.Instance.GetBulletData(bulletID);
                var knives = new List<GameObject>();
                for (var i = 0; i < count; i++)
                {
                    var bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(data.Prefab, bulletID, owner.Team, SpineModel.Center);
                    bullet.Owner = owner;
                    bullet.GetComponent<BulletCmp>().Damage = damage;
                    knives.Add(bullet.gameObject);
                }

                var parent = transform.Find("Model/GunRotateCenter");
                var ring = parent.Find("FlyKnife1");
                // The first call builds the FlyKnife1 ring under GunRotateCenter; later calls find
                // it and add the new knives to the existing ring.
                if (ring == null)
                {
                    var ringObject = new GameObject("FlyKnife1");
                    ring = ringObject.transform;
                    ring.SetParent(parent, false);
                    ghostKnife = ringObject.AddComponent<GhostKnife>();
                    // childNotRotate is set before SetRadius, so the ring starts at the resting
                    // radius holding the spawned knives.
                    ghostKnife.childNotRotate = true;
                    ghostKnife.SetRadius(radius, knives);
                    ghostKnife.RotationSpeed = 300;
                }
                else
                {
                    ghostKnife = ring.GetComponent<GhostKnife>();
                    for (var i = 0; i < count; i++)
                    {
                        ghostKnife.AddChild(knives[i]);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any failure while spawning is logged rather than thrown, so Wakeup's chain still
                // goes on to Idle and resolves.
                Debug.LogError(e.ToString() + "," + e.StackTrace);
            }
        }

        protected override void OnOrganDeath(Unit2 unit)
        {
            // Kills every tween registered with this object's instance ID, stops coroutines and
            // danmaku, and hides the ring so no attack outlives the boss.
            DG.Tweening.DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmakuCmp.StopAll();
            if (ghostKnife)
            {
                ghostKnife.gameObject.SetActive(false);
            }
            magicianController.DropItem(transform.position);
            var effect = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
            effect.transform.position = transform.position + new Vector3(0, 1.36f);
            // Shakes the camera once on death and again 4 seconds later through a delayed
            // coroutine; StopAllCoroutines runs before that coroutine is started, so it is not
            // cancelled.
            CameraController.Instance.Shake(0.1f, 0, 80, 4, CameraController.ShakeType.Displace);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
             {
                 CameraController.Instance.Shake(0.5f, 0, 20, 1, CameraController.ShakeType.Displace);
             }));
        }

        /// <summary>
        /// 停止所有动作
        /// </summary>
        public void Stop()
        {
            // DOKill only kills tweens that target this transform; the DOTween.To tweens in
            // Ability1 target a local variable and are not stopped by it.
            transform.DOKill();
            StopAllCoroutines();
            SpineModel.StopAnimation();
            rigidbody2d.velocity = Vector2.zero;
            Idle();
        }

        public void PlayWudi(Action callback)
        {
            StartCoroutine(PlayWudiAction(callback));
        }

        IEnumerator PlayWudiAction(Action callback)
        {
            // Waits two frames before playing "wudi"; the callback runs when the animation's
            // promise settles, whether or not it completed.
            yield return null;
            yield return null;
            SpineModel.PlayAnimation("wudi", false, true).Then(b =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }

        public override void OnTakeDamage(Unit2 source, DamageInfo damage)
        {
            var health = magicianController.Health.UnitData;
            // At zero health or below the boss dies through the controller's DeathComponent, and
            // the phase logic is skipped.
            if (health.Current <= 0)
            {
                magicianController.GetComponent<DeathComponent>().Die(null, null, true);
                if (BossMessageUI.Instance)
                    BossMessageUI.Instance.SetBossMessage(health, false);
                return;
            }
            switch (magicianController.phase)
            {
                case 0:
                    // A hit that drops health to 70% or below is clamped up to that mark and moves
                    // the phase to 1; for Max 1000 and Current 650, Current becomes 700.
                    if (health.Current <= 0.7f * health.Max)
                    {
                        health.Current = Mathf.CeilToInt(0.7f * health.Max);
                        magicianController.SetPhase(1);
                    }
                    break;
                case 1:
                    // Phase 1 clamps the same way at 40%, so a single hit cannot skip a phase;
                    // phase 2 and above have no clamp.
                    if (health.Current <= 0.4f * health.Max)
                    {
                        health.Current = Mathf.CeilToInt(0.4f * health.Max);
                        magicianController.SetPhase(2);
                    }
                    break;
            }
            if (BossMessageUI.Instance)
                BossMessageUI.Instance.SetBossMessage(health, false);
        }

        public override void Invincible(bool on)
        {
            // The shield follows the invincibility state, turning on and off with it.
            base.Invincible(on);
            if (on)
            {
                shield.EnableShield();
            }
            else
            {
                shield.DisableShield();
            }
        }
    }
}

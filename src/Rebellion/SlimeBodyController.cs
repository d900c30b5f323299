/*
 * Runs the slime boss body: nine public abilities each return a promise that resolves when the
 * move is over. The moves are built from promise chains, coroutines that poll a condition every
 * frame, and Spine animations whose event callbacks start danmagu patterns. Movement goes through
 * dash and dash_move, which steer the rigidbody through Move until the target is within tolerance;
 * Idle then zeroes velocity. While isMoving is set by the ghost-knife route, Update casts the
 * first ability on a short interval. Ability3 spawns creeps, tracks them in monsters and forwards
 * part of their damage to the body. OnTakeDamage clamps health at phase thresholds and advances
 * the boss phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using JetBrains.Annotations;
using Promises;
using Rebellion.AssetBundles;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Rebellion
{
    /// <summary>
    /// Unity adds these three components when the script is attached. Rigidbody2D and ShieldCmp are
    /// fetched in Awake but are not required here, so they must already be on the object before
    /// Move, Idle and Invincible run.
    /// </summary>
    [RequireComponent(typeof(InputCmp))]
    [RequireComponent(typeof(WeaponCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    public class SlimeBodyController : BossOrganController
    {
        private Rigidbody2D rigidbody2d;
        private WeaponCmp weaponCmp;
        private AbilityCmp abilityCmp;
        private InputCmp inputCmp;
        private SlimeController BossController;
        /// <summary>
        /// Assigned in Start rather than Awake, so no ability that plays a pattern may run before
        /// Start has finished.
        /// </summary>
        private Danmaku.DanmakuCmp danmagu;
        private ShieldCmp shield;
        private Transform bullet1;
        private GhostKnife decoration;
        /// <summary>
        /// Change this only through setIsMoving_Quickly, so the speed stays matched to it; Update
        /// reads it every frame.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Time.time of the last cast. It starts at 0, so the first frame of movement casts at
        /// once.
        /// </summary>
        private float lastCastTime;
        /// <summary>
        /// Counts casts made while moving; at 20 it resets and pattern 4 plays.
        /// </summary>
        private int move_talkCount;
        /// <summary>
        /// The setter casts with 'as', so a boss controller that is not a SlimeController is stored
        /// as null. Most members of this class then dereference it.
        /// </summary>
        public override BossController Boss
        {
            get => BossController;
            set => BossController = value as SlimeController;
        }

        /// <summary>
        /// Stats are read from the boss controller, so body and boss share one set.
        /// </summary>
        public override Health2 Stats => BossController.Stats;
        protected override void Awake()
        {
            base.Awake();
            // A child named "Model" must exist; without it Transform.Find returns null and the
            // next Find call throws.
            var model = transform.Find("Model");
            rigidbody2d = GetComponent<Rigidbody2D>();
            weaponCmp = GetComponent<WeaponCmp>();
            abilityCmp = GetComponent<AbilityCmp>();
            inputCmp = GetComponent<InputCmp>();
            shield = GetComponent<ShieldCmp>();
            bullet1 = model.Find("Bullet");
        }

        protected override void Start()
        {
            base.Start();
            SpineModel.PlayAnimation("idle", true, true);
            DamageSource = new DamageInfo(4f, 0f, false, DamageKind.Normal, true);
            // The body's hurt component is pointed at the boss health, so hits on the body lower
            // the shared boss health.
            HurtCmp.HealthComponent = BossController.Health;
            var damage = new Damage2(4f);
            UnitCmp.Controller.Data.AddComponent(damage);
            UnitCmp.Controller.Data.AddComponent(new SecondaryStats(0));

            // The weapon is created from config data, handed to the child weapon controller with
            // this unit's data, and then equipped in slot 0. The weapon controller must exist
            // among the children.
            var weaponController = GetComponentInChildren<Rebellion.Item.WeaponController>();

            var weaponData = ConfigManager.Instance.GetCreepWeaponData(15080);
            var weapon = weaponCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);
            weaponController.Init(weapon, UnitCmp.Controller.Data);
            weaponCmp.EquipWeapon(weapon, 0);
            danmagu = GetComponent<Danmaku.DanmakuCmp>();
        }

        /// <summary>
        /// Matches the public Ability0 to Ability8 methods.
        /// </summary>
        public override int AbilityCount()
        {
            return 9;
        }

        /// <summary>
        /// Faces the player when there is one, starts the four-swing combo and resolves after a
        /// fixed 3.5 s. The combo's waits span 2.4 s, so the last swing has about 1.1 s to play
        /// before Idle.
        /// </summary>
        public IPromise2 Ability0()
        {
            var promise = new Promise();
            UnitController player = Boss.PlayerUnit;
            if (player)
            {
                SpineModel.Flip(player.transform.position - transform.position);
            }
            float duration = 3.5f;
            AttackCombo();
            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () =>
            {
                Idle();
                promise.Resolve();
            }));
            return promise;
        }
        /// <summary>
        /// Dashes to position1, plays attack2 and fires pattern 2 on its animation event. It then
        /// idles and waits a further 1.2 s before resolving.
        /// </summary>
        public IPromise2 Ability1()
        {
            var promise = new Promise();
            float waitSeconds = 1.2f;
            dash().Then(() =>
            {
                SpineModel.PlayAnimationWithEvent("attack2", () =>
                {
                    danmagu.Play(2);
                }, false, 1f, true).Then(done =>
                {
                    Idle();
                    StartCoroutine(CoroutineExtensions.YieldDelay(this, waitSeconds, () =>
                    {
                        promise.Resolve();
                    }));
                });
            });
            return promise;
        }
        /// <summary>
        /// Work happens only while isMoving. With castInterval 0.1 a cast lands at most once per
        /// frame and about every 0.1 s, so the 20th cast, which also plays pattern 4, comes roughly
        /// every two seconds of fast movement.
        /// </summary>
        private void Update()
        {
            if (isMoving)
            {
                float now = Time.time;
                if (now - lastCastTime >= castInterval)
                {
                    lastCastTime = now;
                    CastPrimaryAbility(transform.position);
                    move_talkCount++;
                    if (move_talkCount == 20)
                    {
                        move_talkCount = 0;
                        danmagu.Play(4);
                    }
                }
                // Checked after the cast, so one cast can still happen in the frame the boss dies
                // before fast movement is switched off.
                if (BossController.Dead)
                {
                    setIsMoving_Quickly(false);
                }
            }
        }
        /// <summary>
        /// Casts the ability at index 0 without a target; the ability list must not be empty.
        /// </summary>
        private void CastPrimaryAbility(Vector3 target)
        {
            var ability = abilityCmp.GetAbilities()[0];
            inputCmp.CastAbilityNoTarget(ability);
        }
        /// <summary>
        /// Resolves at once when there is no player. Otherwise path1 is shuffled in place, so the
        /// route order changes on each call and the shuffled order stays in the boss controller;
        /// the path needs at least four points. The first leg to path_0 runs at normal speed, then
        /// fast movement with casting covers points 1, 2 and 3 and returns to 0.
        /// </summary>
        private IPromise2 noDrawGhostKnife()
        {
            var promise = new Promise();
            if (BossController.PlayerUnit == null)
            {
                promise.Resolve();
                return promise;
            }
            global::Utils.RandomHelper.WeightedIndex(new float[] { 0.5f, 0.5f });
            global::Utils.RandomHelper.Shuffle(BossController.path1);
            Vector2 path_0 = BossController.path1[0];
            Vector2 path_1 = BossController.path1[1];
            Vector2 path_2 = BossController.path1[2];
            Vector2 path_3 = BossController.path1[3];
            dash_move(path_0, true).Then(() =>
            {
                setIsMoving_Quickly(true);
                Promise.Sequence(new Func<IPromise2>[]
                {
                    () => dash_move(path_1, true),
                    () => dash_move(path_2, true),
                    () => dash_move(path_3, true),
                    () => dash_move(path_0, true)
                }).Then(() =>
                {
                    setIsMoving_Quickly(false);
                    Idle();
                    promise.Resolve();
                });
            });
            return promise;
        }
        /// <summary>
        /// Speed is 10 while moving and 8 otherwise. This overwrites the public MovementSpeed, so
        /// its initial value of 4 holds only until the first call, which Stop and OnOrganDeath also
        /// make.
        /// </summary>
        private void setIsMoving_Quickly(bool value)
        {
            isMoving = value;
            if (value)
            {
                MovementSpeed = 10;
            }
            else
            {
                MovementSpeed = 8;
            }

        }
        public IPromise2 Ability2()
        {
            var promise = new Promise();
            noDrawGhostKnife().Then(() =>
            {
                Idle();
                promise.Resolve();
            });
            return promise;
        }
        /// <summary>
        /// After the dash, tick is polled every frame by YieldWaitUntil and steps through phases on
        /// its own timer. Timeline: 1 s, then attack4 (shrink and spawn); 1.6 s, then a combo;
        /// three more combos 4 s apart; 4 s later a dash back, recall and regrow; 2 s later it
        /// resolves. That is about 20.6 s plus dash time.
        /// </summary>
        public IPromise2 Ability3()
        {
            var promise = new Promise();
            dash().Then(() =>
            {
                float phaseTimer = 0f;
                int phaseIndex = 0;
                ConditionDelegate tick = () =>
                {
                    // Iterates from the end because Die can raise the Died handler that removes
                    // the creep from monsters, which would shift later indices.
                    if (Boss.Dead)
                    {
                        for (int i = monsters.Count - 1; i >= 0; i--)
                        {
                            monsters[i].GetComponent<DeathComponent>().Die(null, null, true);
                        }
                        return true;
                    }
                    // The timer advances only while a player exists. Losing the player falls
                    // through to Idle and ends the ability.
                    if (Boss.PlayerUnit)
                    {
                        phaseTimer += Time.deltaTime;
                        switch (phaseIndex)
                        {
                            case 0:
                                if (phaseTimer >= 1f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 1;
                                    Singleton<SoundManager>.Instance.PlayThrottled(52009, transform.position, false);
                                    SpineModel.PlayAnimationWithEvent("attack4", () =>
                                    {
                                        Singleton<SoundManager>.Instance.PlayThrottled(52007, transform.position, false);
                                        // Shrinks the body to half size over 2 s; phase 5 scales
                                        // it back to one.
                                        transform.DOScale(new Vector3(0.5f, 0.5f, 1f), 2f);
                                        SpawnMonster();
                                    }, false, 1f, true).Then(done =>
                                    {
                                        Idle();
                                    });
                                }
                                break;
                            case 1:
                                if (phaseTimer >= 1.6f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 2;
                                    AttackCombo();
                                }
                                break;
                            case 2:
                                if (phaseTimer >= 4f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 3;
                                    AttackCombo();
                                }
                                break;
                            case 3:
                                if (phaseTimer >= 4f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 4;
                                    AttackCombo();
                                }
                                break;
                            case 4:
                                if (phaseTimer >= 4f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 5;
                                    AttackCombo();
                                }
                                break;
                            case 5:
                                if (phaseTimer >= 4f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 6;
                                    dash().Then(() =>
                                    {
                                        IdleAndRecallMonsters();
                                        transform.DOScale(Vector3.one, 2f);
                                        Singleton<SoundManager>.Instance.PlayThrottled(52008, transform.position, false);
                                    });
                                }
                                break;
                            case 6:
                                if (phaseTimer >= 2f)
                                {
                                    phaseTimer = 0f;
                                    phaseIndex = 7;
                                    return true;
                                }
                                break;
                        }
                        return false;
                    }
                    Idle();
                    return true;
                };
                StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, tick, () =>
                {
                    promise.Resolve();
                }));
            });
            return promise;
        }
        /// <summary>
        /// Runs as a coroutine, so Stop and OnOrganDeath cancel any swings that remain.
        /// </summary>
        private void AttackCombo()
        {
            StartCoroutine(AttackComboRoutine());
        }
        /// <summary>
        /// Four attack1 swings 0.8 s apart. Only the first one's event plays pattern 0; every swing
        /// plays the attack sound, and the first and last return to idle when their animation
        /// completes.
        /// </summary>
        private IEnumerator AttackComboRoutine()
        {
            SpineModel.PlayAnimationWithEvent("attack1", () =>
            {
                PlayAttackSound();
                danmagu.Play(0);
            }, false, 1f, true).Then(done =>
            {
                Idle();
            });
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true).Then(done =>
            {
                Idle();
            });
        }
        private void AttackBarrage()
        {
            StartCoroutine(AttackBarrageRoutine());
        }
        /// <summary>
        /// The same scheme as the combo but with six swings, pattern 1 on the first event, and 4.0
        /// s of waits in all.
        /// </summary>
        private IEnumerator AttackBarrageRoutine()
        {
            SpineModel.PlayAnimationWithEvent("attack1", () =>
            {
                PlayAttackSound();
                danmagu.Play(1);
            }, false, 1f, true).Then(done =>
            {
                Idle();
            });
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true);
            yield return new WaitForSeconds(0.8f);
            SpineModel.PlayAnimationWithEvent("attack1", PlayAttackSound, false, 1f, true).Then(done =>
            {
                Idle();
            });
        }
        private void PlayAttackSound()
        {
            Singleton<SoundManager>.Instance.PlayThrottled(52002, transform.position, false);
        }
        private void IdleAndRecallMonsters()
        {
            Idle();
            RecallMonsters();
        }
        /// <summary>
        /// landingPoint adds the local position to the parent position, which matches the world
        /// position only while the parent is unrotated and unscaled. Each creep jumps there over
        /// 1.5 s and is then despawned. go is captured per iteration so each callback despawns its
        /// own creep.
        /// </summary>
        private void RecallMonsters()
        {
            Vector3 landingPoint = transform.parent.position + transform.localPosition;
            for (int i = 0; i < monsters.Count; i++)
            {

                var go = monsters[i].gameObject;
                monsters[i].DOJump(landingPoint, 2f, 1, 1.5f).OnComplete(() =>
                {
                    TrashMan.despawn(go);
                });


            }
            // Cleared at once, so Died handlers that run later find nothing to remove.
            monsters.Clear();
        }
        /// <summary>
        /// 生成怪物
        /// </summary>
        private void SpawnMonster()
        {
            // Picks 15 random points within radius 6 around the body. Only points for which the
            // map finds an empty spot spawn a creep, so fewer than 15 may appear. Each creep
            // starts at position1, relative to the parent, and jumps to its free spot.
            int count = 15;
            Vector2 center = transform.parent.position + transform.localPosition;
            List<Vector2> points = new List<Vector2>();
            float range = 6;
            for (int i = 0; i < count; i++)
            {
                Vector2 offset = Random.insideUnitCircle * range;
                points.Add(offset + center);
            }


            foreach (var point in points)
            {
                var freePoint = MapSystem.Instance2.FindPointEmpty(point, MapSystem.Instance2.Maps.CurrentRoomIndex);
                if (freePoint.HasValue)
                {
                    SendMonster(Unit.Controller.Data, freePoint.Value, (Vector2)transform.parent.position + BossController.position1);
                }
            }
        }
        /// <summary>
        /// When Offset is given, the creep spawns there and jumps to pos; without it, the creep
        /// spawns at pos. AI stays off until the jump lands. If the boss is already dead, the creep
        /// is spawned but is not tracked, jumped, or given its AI back.
        /// </summary>
        private void SendMonster(Unit2 unit, Vector2 pos, Vector2? Offset = null)
        {
            int MonsterID = 10095;
            UnitController currentMonster = null;
            Vector2 spawnPoint = pos;
            if (Offset != null)
            {
                spawnPoint = (Vector2)Offset;
            }
            currentMonster = UnitSpawnMgr.Instance.SpawnCreep(MonsterID, spawnPoint, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
            var die = currentMonster.GetComponent<DeathComponent>();
            currentMonster.GetComponent<AiBrain>().enabled = false;
            if (!BossController.Dead)
            {
                monsters.Add(currentMonster.transform);
                currentMonster.transform.DOJump(pos, 2f, 1, 1f).OnComplete(() =>
                {
                    currentMonster.GetComponent<AiBrain>().enabled = true;
                });
                HurtBaseCmp hurt = currentMonster.GetComponent<HurtBaseCmp>();
                if (hurt)
                {
                    // Every hit on the creep is passed on to the body through
                    // StatusField_SlimeBody.
                    hurt.AfterDamage += (source, damage) =>
                    {
                        StatusField_SlimeBody(source, damage);
                    };
                }
                die.Died += (deadUnit) =>
                {
                    // Keeps monsters limited to living creeps, so Ability3's death cleanup and
                    // RecallMonsters skip creeps that died earlier.
                    monsters.Remove(die.transform);
                };
            }
        }
        /// <summary>
        /// Scales the damage by damageShareRatio before applying it to the body. Example: a creep
        /// takes 50, so with ratio 0.1 the body takes 5.
        /// </summary>
        private void StatusField_SlimeBody(Unit2 source, DamageInfo damage)
        {
            damage.Total *= damageShareRatio;
            HurtCmp.TakeDamage(source, damage);
        }
        /// <summary>
        /// Resolves after 5 s without calling Idle; the barrage's last swing returns to idle when
        /// its animation completes.
        /// </summary>
        public IPromise2 Ability4()
        {
            var promise = new Promise();
            UnitController player = Boss.PlayerUnit;
            if (player)
            {
                SpineModel.Flip(player.transform.position - transform.position);
            }
            float duration = 5;
            AttackBarrage();
            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () =>
            {
                promise.Resolve();
            }));
            return promise;
        }
        /// <summary>
        /// Dashes, plays attack2 with pattern 3 on its event, then plays attack2 once more without
        /// an event before idling and resolving.
        /// </summary>
        public IPromise2 Ability5()
        {
            var promise = new Promise();
            dash().Then(() =>
            {
                SpineModel.PlayAnimationWithEvent("attack2", () =>
                {
                    danmagu.Play(3);
                }, false, 1f, true).Then(done =>
                {
                    SpineModel.PlayAnimation("attack2", false, true).Then(finished =>
                    {
                        Idle();
                        promise.Resolve();
                    });
                });
            });
            return promise;
        }
        /// <summary>
        /// Like Ability0, but pattern 2 is fired at once alongside the combo instead of waiting for
        /// an animation event.
        /// </summary>
        public IPromise2 Ability6()
        {
            var promise = new Promise();
            UnitController player = Boss.PlayerUnit;
            if (player)
            {
                SpineModel.Flip(player.transform.position - transform.position);
            }
            float duration = 3.5f;
            AttackCombo();
            danmagu.Play(2);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () =>
            {
                Idle();
                promise.Resolve();
            }));
            return promise;
        }
        /// <summary>
        /// Runs the ghost-knife route, then the Ability1 sequence without the closing wait.
        /// </summary>
        public IPromise2 Ability7()
        {
            var promise = new Promise();
            noDrawGhostKnife().Then(() =>
            {
                dash().Then(() =>
                {
                    SpineModel.PlayAnimationWithEvent("attack2", () =>
                    {
                        danmagu.Play(2);
                    }, false, 1f, true).Then(done =>
                    {
                        Idle();
                        promise.Resolve();
                    });
                });
            });
            return promise;
        }

        /// <summary>
        /// Runs the ghost-knife route, then the Ability5 sequence.
        /// </summary>
        public IPromise2 Ability8()
        {
            var promise = new Promise();
            noDrawGhostKnife().Then(() =>
            {
                dash().Then(() =>
                {
                    SpineModel.PlayAnimationWithEvent("attack2", () =>
                    {
                        danmagu.Play(3);
                    }, false, 1f, true).Then(done =>
                    {
                        SpineModel.PlayAnimation("attack2", false, true).Then(finished =>
                        {
                            Idle();
                            promise.Resolve();
                        });
                    });
                });
            });
            return promise;
        }

        /// <summary>
        /// Steers toward BossController.position1, which is compared with localPosition and so lies
        /// in parent space; arrival is within 0.1. The first direct call passes allowAttack true,
        /// so Move can start attack3. allowAttack is then cleared, so later polls only steer.
        /// </summary>
        private IPromise2 dash()
        {
            var promise = new Promise();
            bool allowAttack = true;
            ConditionDelegate reached = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }
                if (Boss.PlayerUnit)
                {
                    Vector2 offset = BossController.position1 - (Vector2)transform.localPosition;
                    if (offset.magnitude <= 0.1f)
                    {
                        Idle();
                        return true;
                    }
                    Move(offset, 1, allowAttack);
                    return false;
                }
                else
                {
                    Idle();
                    return true;
                }
            };
            // This call happens before allowAttack is set to false, and is the only one that can
            // start the attack animation.
            reached.Invoke();
            allowAttack = false;
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, reached, () =>
            {
                promise.Resolve();
            }));
            return promise;
        }
        /// <summary>
        /// Like dash but with a target argument and a 0.15 tolerance, and allowAttack is passed to
        /// Move on every poll. On arrival velocity is always zeroed, but the idle animation plays
        /// only when allowAttack is true.
        /// </summary>
        private IPromise2 dash_move(Vector2 targetPoint, bool allowAttack = true)
        {
            var promise = new Promise();
            ConditionDelegate reached = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }
                if (Boss.PlayerUnit)
                {
                    Vector2 offset = targetPoint - (Vector2)transform.localPosition;
                    if (offset.magnitude <= 0.15f)
                    {
                        if (allowAttack)
                        {
                            Idle();
                        }
                        rigidbody2d.velocity = Vector2.zero;
                        return true;
                    }
                    Move(offset, 1, allowAttack);
                    return false;
                }
                else
                {
                    Idle();
                    return true;
                }
            };
            reached.Invoke();
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, reached, () =>
            {
                promise.Resolve();
            }));
            return promise;
        }
        /// <summary>
        /// Acts only while the unit data is not active; otherwise velocity is zeroed. Speed is
        /// MovementSpeed times rate; for example 10 × 1 gives 10 units per second along the
        /// normalized direction. The handler is removed before it is added, so each track holds it
        /// at most once.
        /// </summary>
        public void Move(Vector2 direction, float rate = 1, bool force = false)
        {
            SpineModel.Flip(direction);
            if (Unit.Controller.Data.IsActive == false && force)
            {
                var tracks = SpineModel.PlayAnimationRetTrack("attack3", 1f, true, true);
                for (int i = 0; i < tracks.Count; i++)
                {
                    if (tracks[i] != null)
                    {
                        tracks[i].Event -= OnAttackTrackEvent;
                        tracks[i].Event += OnAttackTrackEvent;
                    }

                }
            }

            if (Unit.Controller.Data.IsActive == false)
            {
                rigidbody2d.velocity = direction.normalized * MovementSpeed * rate;
            }
            else
            {
                rigidbody2d.velocity = Vector2.zero;
            }
        }

        protected void OnAttackTrackEvent(Spine.TrackEntry entry, Spine.SpineEventArgs e)
        {
            Singleton<SoundManager>.Instance.PlayThrottled(52001, transform.position, false);
        }

        /// <summary>
        /// Velocity is always zeroed; the idle animation plays only when the unit data is not
        /// active and playIdle is true.
        /// </summary>
        public void Idle(bool playIdle = true)
        {
            Debug.Log("Idle," + Time.time);
            if (Unit.Controller.Data.IsActive == false && playIdle)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }
            rigidbody2d.velocity = Vector2.zero;
        }

        /// <summary>
        /// Kills tweens on this transform and every coroutine, including pending delays and
        /// wait-until loops. Promises from running abilities that depend on those coroutines are
        /// left unresolved.
        /// </summary>
        public void Stop(bool stopAnimation = true)
        {
            transform.DOKill();
            StopAllCoroutines();
            if (stopAnimation)
            {
                SpineModel.StopAnimation();
            }
            setIsMoving_Quickly(false);
            rigidbody2d.velocity = Vector2.zero;
            Idle();
        }

        public void PlayWudi(Action callback)
        {
            StartCoroutine(PlayWudi2(callback));
        }
        /// <summary>
        /// Waits two frames, then plays the wudi animation once and invokes the callback when it
        /// completes.
        /// </summary>
        private IEnumerator PlayWudi2(Action callback)
        {
            yield return null;
            yield return null;
            SpineModel.PlayAnimation("wudi", false, true).Then((bool done) =>
            {
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Resolves before returning, so a Then attached by the caller can run at once.
        /// </summary>
        public IPromise2 Wakeup()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        /// <summary>
        /// Stops its tweens, coroutines, fast movement and patterns, drops items and recalls
        /// creeps. The parent moves to z 0.1 over 1 s, and a second sound plays when that move
        /// ends. The camera shakes strongly at once and lightly after 4 s; that delayed shake is
        /// started after StopAllCoroutines, so it still runs.
        /// </summary>
        protected override void OnOrganDeath(Unit2 unit)
        {
            Singleton<SoundManager>.Instance.PlayThrottled(52012, transform.position, false);
            transform.parent.DOMoveZ(0.1f, 1).OnComplete(() =>
            {
                Singleton<SoundManager>.Instance.PlaySound(52011, false);
            });
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            setIsMoving_Quickly(false);
            danmagu.StopAll();
            if (decoration)
            {
                decoration.gameObject.SetActive(false);
            }
            BossController.DropItem(transform.position);
            RecallMonsters();
            rigidbody2d.velocity = Vector2.zero;
            var deathEffect = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
            deathEffect.transform.position = transform.position + new Vector3(0, 1.36f);
            CameraController.Instance.Shake(0.1f, 0f, 80, 4, CameraController.ShakeType.Displace);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
             {
                 CameraController.Instance.Shake(0.5f, 0, 20, 1, CameraController.ShakeType.Displace);
             }));
        }

        /// <summary>
        /// Each phase clamps health to its threshold, so one large hit cannot skip a phase.
        /// Example: Max 1000 in phase 0, a hit to 700 sets health to 840 and moves to phase 1.
        /// Phase 3 and above have no clamp.
        /// </summary>
        public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
        {
            Health2 health = BossController.Health.UnitData;
            // Death is requested before the phase checks, and the switch is then skipped in the
            // same call.
            if (health.Current <= 0)
            {
                BossController.GetComponent<DeathComponent>().Die(null, null, true);
            }
            else
            switch (BossController.phase)
            {
                case 0:
                    if (health.Current <= 0.84f * health.Max)
                    {
                        health.Current = Mathf.CeilToInt(0.84f * health.Max);
                        BossController.SetPhase(1);
                    }
                    break;
                case 1:
                    if (health.Current <= 0.67f * health.Max)
                    {
                        health.Current = Mathf.CeilToInt(0.67f * health.Max);
                        BossController.SetPhase(2);
                    }
                    break;
                case 2:
                    if (health.Current <= 0.33f * health.Max)
                    {
                        health.Current = Mathf.CeilToInt(0.33f * health.Max);
                        BossController.SetPhase(3);
                    }
                    break;
            }
            // The boss message UI is refreshed after every hit, including the one that kills.
            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(health, false, 0);
            }
        }

        /// <summary>
        /// Shrinks to 0.8 scale over 0.1 s, then calls Die on Die2 at once, without waiting for the
        /// tween.
        /// </summary>
        public void DelayDie()
        {
            transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.1f);
            Debug.Log("die," + Time.time);
            Die2.Die(null, null, true);
        }

        /// <summary>
        /// Turning invincibility on enables the shield. Turning it off disables the shield and adds
        /// poison immunity each time.
        /// </summary>
        public override void Invincible(bool invincible)
        {
            base.Invincible(invincible);
            if (invincible)
            {
                shield.EnableShield();
            }
            else
            {
                shield.DisableShield();
                UnitCmp.Controller.Data.AddStatus(UnitState2.PoisonImmune);

            }
        }

        /// <summary>
        /// Overwritten by setIsMoving_Quickly; Move multiplies it by rate.
        /// </summary>
        public float MovementSpeed = 4;
        public float AttackRange = 2.8f;
        /// <summary>
        /// Seconds between casts while isMoving.
        /// </summary>
        private float castInterval = 0.1f;
        /// <summary>
        /// Transforms of spawned creeps still being tracked; entries are removed on death and
        /// cleared on recall.
        /// </summary>
        private List<Transform> monsters = new List<Transform>();
        /// <summary>
        /// Share of a creep's damage passed on to the body.
        /// </summary>
        private float damageShareRatio = 0.1f;

    }
}

/*
 * Drives the body of the wolf king boss. It wires the body's hurt handling to the shared boss
 * health, equips a melee weapon, and exposes fifteen attack routines, Ability0 through Ability14,
 * each returning a promise that resolves when the attack finishes. The simple attacks pair a Spine
 * animation with danmaku, sounds or an ability cast fired on animation events. The dash attacks
 * pick world-space targets inside the boss's MoveSpace and reach them through MoveTo and the timed
 * Move. Idle, TurnAbilities and OnOrganDeath stop that shared motion and coroutine state.
 */
using UnityEngine;
using Rebellion.Danmaku;
using Promises;
using Rebellion.AssetBundles;
using DG.Tweening;
using Rebellion.Abilities;
using Rebellion.Item;

namespace Rebellion
{
    public class WolfKingBodyController : BossOrganController
    {
        /// <summary>
        /// Owning boss controller, assigned through the Boss setter; health, player lookup, move
        /// space and phase logic are all read from it.
        /// </summary>
        WolfKingController thiz;
        DanmakuCmp danmakuCpm;
        Rigidbody2D rb;
        ShieldCmp shieldCmp;
        AbilityCmp abilityCmp;
        InputCmp inputCmp;
        WeaponCmp equipCmp;
        /// <summary>
        /// Timer of the current timed Move; a new timed move or Idle stops it, so only one pending
        /// arrival callback exists at a time.
        /// </summary>
        Coroutine coroutine;
        /// <summary>
        /// World units per second at a speed ratio of 1; MoveTo and both Move overloads scale it by
        /// spdRatio.
        /// </summary>
        public float MovementSpeed = 12;

        public override Health2 Stats
        {
            get { return thiz.Stats; }
        }

        public override BossController Boss
        {
            get { return thiz; }
            // The cast yields null for any controller that is not a WolfKingController, which
            // would break every later use of thiz.
            set { thiz = value as WolfKingController; }
        }

        protected override void Awake()
        {
            base.Awake();

            rb = GetComponent<Rigidbody2D>();
            shieldCmp = GetComponent<ShieldCmp>();
            danmakuCpm = GetComponent<DanmakuCmp>();
            abilityCmp = GetComponent<AbilityCmp>();
            inputCmp = GetComponent<InputCmp>();
            equipCmp = GetComponent<WeaponCmp>();
        }

        protected override void Start()
        {
            base.Start();
            SpineModel.PlayAnimation("idle", true, true);
            DamageSource = new DamageInfo(3, 0, false, DamageKind.Normal, true);

            // Damage taken by this organ is applied to the boss's shared health rather than to a
            // separate pool, which is why OnTakeDamage reads thiz.Health.
            HurtCmp.HealthComponent = thiz.Health;

            var invincible = new Damage2(4);
            UnitCmp.Controller.Data.AddComponent(invincible);

            // The weapon is created from config data, initialised on the child melee manager with
            // this unit's data, then equipped in slot 0; Init runs before EquipWeapon.
            var meleeManager = GetComponentInChildren<Rebellion.Item.WeaponController>();
            var d = ConfigManager.Instance.GetCreepWeaponData(25014);
            var data = equipCmp.CreateWeapon(d, 1, ItemQuality.white, 0);
            meleeManager.Init(data, UnitCmp.Controller.Data);
            equipCmp.EquipWeapon(data, 0);
        }

        public override int AbilityCount()
        {
            // Matches the fifteen attack routines Ability0 through Ability14.
            return 15;
        }

        public IPromise2 Ability0()
        {
            var p = new Promise();

            Singleton<SoundManager>.Instance.PlayThrottled(53004, transform.position, false);
            // Danmaku 0 fires from the animation event. If the animation's promise reports false,
            // p is left unresolved.
            SpineModel.PlayAnimationWithEvent("attack8", () =>
            {
                danmakuCpm.Play(0);
            }, true, 1.0f, true).Then((b) =>
            {
                if (!b) return;

                p.Resolve();
            });

            return p;
        }

        public IPromise2 Ability1()
        {
            var p = new Promise();

            if (thiz.PlayerUnit)
            {
                // The aim vector runs from danmaku 1's emitter centre to the player model's
                // centre. It is computed once before the animation, so every volley in this attack
                // uses the same direction.
                var target = thiz.PlayerUnit.GetComponent<ModelCmp>().Center - danmakuCpm.Danmakus[1].Center.position;
                SpineModel.Flip(target);
                danmakuCpm.SetDirect(1, target);
            }

            // The event callback counts events: odd events (1, 3, …) fire danmaku 1, event 0 plays
            // one sound and event 2 another.
            int counter = 0;
            SpineModel.PlayAnimationWithEvent("attack1", () =>
            {
                if (counter % 2 == 1)
                {
                    danmakuCpm.Play(1);
                }
                else if (counter == 0)
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53005, transform.position, false);
                }
                else if (counter == 2)
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53006, transform.position, false);
                }
                
                counter++;
            }, true, 1.0f, true).Then((b) =>
            {
                if (!b) return;

                p.Resolve();
            });

            return p;
        }

        /// <summary>
        /// Dash leg used by Ability2: plays the dash animation without its own danmaku and moves at
        /// 1.5 times MovementSpeed. It stops danmaku 2 on arrival.
        /// </summary>
        IPromise2 Ability2a(Vector2 target)
        {
            var p = new Promise();

            SpineModel.PlayAnimation("attack4", true, true);
            var go = AssetBundleManager.GetRecycledGameObject("ability/WolfKingDashEffect", true);
            go.transform.position = transform.position;
            Vector2 dir = target - (Vector2)transform.position;
            // The effect is mirrored on x so it faces the dash direction; a target straight above
            // or below counts as leftward.
            go.transform.localScale = new Vector3(dir.x > 0 ? 1 : -1, 1, 1);
            // playAnimation is false so MoveTo leaves the attack4 animation running instead of
            // switching to move.
            MoveTo(target, 1.5f, false).Then(() =>
            {
                danmakuCpm.Stop(2);
                p.Resolve();
            });

            return p;
        }

        /// <summary>
        /// Dash leg used by Ability6: starts danmaku 2 for the length of the dash, moves at twice
        /// MovementSpeed, and stops danmaku 2 once MoveTo resolves.
        /// </summary>
        IPromise2 Ability2b(Vector2 target)
        {
            var p = new Promise();

            danmakuCpm.Play(2);
            Vector2 dir = target - (Vector2)transform.position;
            Singleton<SoundManager>.Instance.PlayThrottled(53002, transform.position, false);
            SpineModel.PlayAnimationWithEvent("attack4", () =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(53003, transform.position, false);
            }, true, 1.0f, true);
            var go = AssetBundleManager.GetRecycledGameObject("ability/WolfKingDashEffect", true);
            go.transform.position = transform.position;
            go.transform.localScale = new Vector3(dir.x > 0 ? 1 : -1, 1, 1);
            MoveTo(target, 2, false).Then(() =>
            {
                danmakuCpm.Stop(2);
                p.Resolve();
            });

            return p;
        }

        public IPromise2 Ability2()
        {
            var p = new Promise();

            if (thiz.PlayerUnit)
            {
                // The target overshoots the player by 10 units along the boss-to-player line.
                // Example: boss at (0,0), player at (3,4) gives preV (3,4), normalized (0.6,0.8),
                // target (3,4)+(6,8) = (9,12).
                var preV = (Vector2)thiz.PlayerUnit.transform.position - (Vector2)this.transform.position;
                var targetPlayerPos = (Vector2)this.transform.position + preV + preV.normalized * 10;
                var range = thiz.MoveSpace;
                // MoveSpace is stored in the boss's local space; only its position is moved to
                // world space, and its size is left unscaled.
                range.position = thiz.transform.localToWorldMatrix.MultiplyPoint3x4(range.position);
                Vector2[] intersections;
                if (!range.Contains(targetPlayerPos))
                {
                    // An out-of-range target is pulled back to the first point where the dash
                    // segment meets the rectangle, then 0.68 units back toward the boss. If there
                    // is no intersection, the out-of-range target is kept.
                    if (Geometry.GeometryUtil.IntersectRect(range, new Geometry.LineSegment((Vector2)transform.position, targetPlayerPos), out intersections) > 0)
                    {
                        targetPlayerPos = intersections[0] - preV.normalized * 0.68f;
                    }
                }
                // The range marker appears at the dash end point and despawns after one second.
                var hint = AssetBundleManager.GetRecycledGameObject("ability/WolfKingAttackRangeShowEffect", true);
                hint.transform.position = targetPlayerPos;
                TrashMan.despawnAfterDelay(hint, 1f);

                Singleton<SoundManager>.Instance.PlayThrottled(53001, transform.position, false);
                SpineModel.PlayAnimationWithEvent("attack3", () =>
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53002, transform.position, false);
                    Singleton<SoundManager>.Instance.PlayThrottled(53003, transform.position, false);
                }, true, 1.0f, true).Then((b) =>
                {
                    if (!b) return;
                    // Wind-up animation, then the dash, then the recovery animation attack5; p
                    // resolves only after the recovery reports true.
                    Ability2a(targetPlayerPos).Then(() =>
                    {
                        SpineModel.PlayAnimation("attack5", false, true).Then((vvv) =>
                        {
                            if (!vvv) return;
                            p.Resolve();
                        });
                    });
                });
            }
            else
            {
                // With no player unit the attack resolves at once without any animation.
                p.Resolve();
            }

            return p;
        }

        public IPromise2 Ability3()
        {
            var p = new Promise();

            Singleton<SoundManager>.Instance.PlayThrottled(53007, transform.position, false);
            SpineModel.PlayAnimationWithEvent("attack6", () =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(53012, transform.position, false);
                var a = abilityCmp.GetAbilityByName("wolf_king_boss_shock_wave");
                inputCmp.CastAbilityNoTarget(a);
            }, true, 1.0f, true).Then((b) =>
            {
                if (!b) return;

                p.Resolve();
            });

            return p;
        }

        public IPromise2 Ability4()
        {
            // Two Ability0 volleys back to back; the second starts only after the first resolves.
            return Promise.Sequence(() => Ability0(), 
                () => Ability0());
        }

        public IPromise2 Ability5()
        {
            var p = new Promise();

            int counter = 0;
            // Like Ability1, but each odd event re-aims at the player's current centre before
            // firing danmaku 1. Even events 0, 2 and 4 play one sound, and later even events play
            // the other.
            SpineModel.PlayAnimationWithEvent("attack2", () =>
            {
                if (counter % 2 == 1)
                {
                    if (thiz.PlayerUnit)
                    {
                        var target = thiz.PlayerUnit.GetComponent<ModelCmp>().Center - danmakuCpm.Danmakus[1].Center.position;
                        SpineModel.Flip(target);
                        danmakuCpm.SetDirect(1, target);
                    }
                    danmakuCpm.Play(1);
                }
                else
                {
                    if (counter == 0 || counter == 2 || counter == 4)
                    {
                        Singleton<SoundManager>.Instance.PlayThrottled(53005, transform.position, false);
                    }
                    else
                    {
                        Singleton<SoundManager>.Instance.PlayThrottled(53006, transform.position, false);
                    }
                    
                }


                counter++;
            }, true, 1.0f, true).Then((b) =>
            {
                if (!b) return;

                p.Resolve();
            });

            return p;
        }

        public IPromise2 Ability6()
        {
            var p = new Promise();

            if (thiz.PlayerUnit)
            {
                var target = (Vector2)thiz.PlayerUnit.transform.position - (Vector2)this.transform.position;
                // Faces the player before the zig-zag. The dash legs below do not flip the model,
                // so it keeps this facing.
                SpineModel.Flip(target.normalized);

                var range = thiz.MoveSpace;
                range.position = thiz.transform.localToWorldMatrix.MultiplyPoint3x4(range.position);
                // Builds a path of three random waypoints starting from the current position.
                Vector2[] points = new Vector2[4];
                points[0] = transform.position;
                for (int i = 1; i < points.Length; i++)
                {
                    Vector2 t = points[i - 1];
                    while (true)
                    {
                        // The integer overload of Random.Range gives a step length of 10 to 29
                        // units in a uniformly random direction. Candidates are drawn again until
                        // one lands inside the world-space move range, so each leg starts at the
                        // previous waypoint.
                        var r = Random.Range(10, 30);
                        var r2 = Random.Range(0, Mathf.PI * 2);
                        Vector2 u = new Vector2(Mathf.Cos(r2), Mathf.Sin(r2));
                        var t2 = t + u * r;
                        if (range.Contains(t2))
                        {
                            points[i] = t2;
                            break;
                        }
                    }
                }

                // A marker is shown on each of the three waypoints, not on the start point.
                for (int i = 0; i < points.Length - 1; i++)
                {
                    var hint = AssetBundleManager.GetRecycledGameObject("ability/WolfKingAttackRangeShowEffect", true);
                    hint.transform.position = points[i + 1];
                    TrashMan.despawnAfterDelay(hint, 1f);
                }

                Singleton<SoundManager>.Instance.PlayThrottled(53001, transform.position, false);
                SpineModel.PlayAnimationWithEvent("attack3", () =>
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53002, transform.position, false);
                    Singleton<SoundManager>.Instance.PlayThrottled(53003, transform.position, false);
                }, true, 1.0f, true).Then((b) =>
                {
                    if (!b) return;

                    // The three Ability2b dashes run in order. Each leg measures its direction
                    // from where the previous leg left the body.
                    Promise.Sequence(
                        () => Ability2b(points[1]),
                        () => Ability2b(points[2]),
                        () => Ability2b(points[3])).Then(() =>
                        {
                            SpineModel.PlayAnimation("attack5", false, true).Then((vvv) =>
                            {
                                if (!vvv) return;
                                p.Resolve();
                            });
                        });
                });
            }
            else
            {
                p.Resolve();
            }

            return p;
        }

        public IPromise2 Ability7()
        {
            // The remaining abilities chain two earlier attacks in sequence; the second starts
            // only after the first resolves.
            return Promise.Sequence(() => Ability0(), 
                () => Ability1());
        }

        public IPromise2 Ability8()
        {
            return Promise.Sequence(() => Ability3(), 
                () => Ability0());
        }

        public IPromise2 Ability9()
        {
            return Promise.Sequence(() => Ability3(), 
                () => Ability1());
        }

        public IPromise2 Ability10()
        {
            return Promise.Sequence(() => Ability4(), 
                () => Ability3());
        }

        public IPromise2 Ability11()
        {
            return Promise.Sequence(() => Ability5(), 
                () => Ability3());
        }

        public IPromise2 Ability12()
        {
            return Promise.Sequence(() => Ability6(), 
                () => Ability4());
        }

        public IPromise2 Ability13()
        {
            return Promise.Sequence(() => Ability6(), 
                () => Ability5());
        }

        public IPromise2 Ability14()
        {
            return Promise.Sequence(() => Ability6(), 
                () => Ability3());
        }

        /// <summary>
        /// Untimed move: sets a constant velocity along pos's direction and keeps it until another
        /// move or Idle changes it. pos is used as a direction, not a destination.
        /// </summary>
        public void Move(Vector2 pos, float spdRatio = 1f, bool clearAnimation = false)
        {
            SpineModel.Flip(pos);
            if (clearAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
                // Turns on the walking sound loop; Idle turns it off.
                prSounding = true;
                stepSoundCounter = 0;
                PlayMoveEffect();
            }

            // A zero pos gives a zero normalized vector, so the body does not move.
            rb.velocity = pos.normalized * MovementSpeed * spdRatio;
        }

        /// <summary>
        /// Timed move: moves along pos's direction for t seconds, then calls Idle and resolves.
        /// Idle only returns to the idle animation when clearAnimation was true.
        /// </summary>
        public IPromise2 Move(float t, Vector2 pos, float spdRatio = 1f, bool clearAnimation = false)
        {
            var p = new Promise();

            SpineModel.Flip(pos);
            if (clearAnimation)
            {
                SpineModel.PlayAnimation("move", true, true);
                prSounding = true;
                stepSoundCounter = 0;
                PlayMoveEffect();
            }

            rb.velocity = pos.normalized * MovementSpeed * spdRatio;

            // Cancels the previous move's timer so its callback cannot stop this move early or
            // resolve its promise.
            if (coroutine != null) StopCoroutine(coroutine);
            coroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, t, () =>
            {
                Idle(clearAnimation);
                p.Resolve();
            }));

            return p;
        }

        bool prSounding;
        int stepSoundCounter;
        /// <summary>
        /// Plays alternating footstep sounds every 0.15 seconds by scheduling itself again, and
        /// continues until prSounding is cleared.
        /// </summary>
        protected void PlayMoveEffect()
        {
            if (prSounding)
            {
                if (stepSoundCounter % 2 == 0)
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53008, transform.position, false);
                }
                else
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(53010, transform.position, false);
                }

                stepSoundCounter++;
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.15f, () =>
                {
                    PlayMoveEffect();
                }));
            }
        }

        public void Idle(bool clearAnimation = true)
        {
            // Clearing prSounding ends the footstep loop at its next tick.
            prSounding = false;
            if (coroutine != null) StopCoroutine(coroutine);
            if (clearAnimation)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }
            rb.velocity = Vector2.zero;
        }

        /// <summary>
        /// <para>以moveSpeed移动到指定位置</para>
        /// <para>要求播放移动动画或设备速度为0时取消播放移动动画</para>
        /// </summary>
        public IPromise2 MoveTo(Vector2 target, float spdRatio = 1.0f, bool playAnimation = true)
        {
            Vector2 dist = target - (Vector2)transform.position;
            // Travel time is distance over effective speed. Example: 24 units at MovementSpeed 12
            // and spdRatio 2 gives t = 24/12/2 = 1 second, and Move then sets a speed of 24, so
            // the body covers the distance in that time.
            var t = dist.magnitude / MovementSpeed / spdRatio;
            return Move(t, dist, spdRatio, playAnimation);
        }

        public override void OnTakeDamage(Unit2 damage, DamageInfo dealStatus)
        {
            // When the boss reports a phase change, it switches the ability set for its current
            // phase.
            if (thiz.Testphase())
            {
                thiz.TurnAbilities(thiz.Phase, true);
            }

            var info = thiz.Health.UnitData;
            // Death is triggered here when the shared health reaches zero or below.
            if (info.Current <= 0)
            {
                thiz.GetComponent<DeathComponent>().Die(null, null, true);
            }

            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(info, false, 0);
            }
        }

        protected override void OnOrganDeath(Unit2 info)
        {
            UnityEngine.Debug.Log("death");

            // Kills tweens registered under this instance's ID, stops every coroutine, including
            // move timers and footsteps, and stops all danmaku, so no attack continues after
            // death.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmakuCpm.StopAll();

            {
                Idle(false);
            }

            // The death effect spawns 1.36 units above the body, followed by a short shake now and
            // a second shake after 4 seconds.
            AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true).transform.position = transform.position + new Vector3(0, 1.36f);
            CameraController.Instance.Shake(0.1f, 0, 80, 4, CameraController.ShakeType.Displace);

            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
                {
                    CameraController.Instance.Shake(0.5f, 0, 20, 1, CameraController.ShakeType.Displace);
                }));
            }

            thiz.DropItem(transform.position);
        }

        public override void Invincible(bool invincible)
        {
            // The base handles invincibility; the shield component only mirrors that state.
            base.Invincible(invincible);

            if (invincible)
            {
                shieldCmp.EnableShield();
            }
            else
            {
                shieldCmp.DisableShield();
            }
        }

        /// <summary>
        /// Transition between ability sets: it cancels any running attack and movement, then makes
        /// the boss invincible for 4 seconds before resolving.
        /// </summary>
        public IPromise2 TurnAbilities(bool animation = true)
        {
            var p = new Promise();

            DOTween.Kill(GetInstanceID());
            // StopAllCoroutines also ends the footstep loop and any pending move timer, so a
            // promise from an interrupted move is not resolved.
            StopAllCoroutines();
            danmakuCpm.StopAll();
            Invincible(true);

            Idle(false);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
            {
                Invincible(false);
                p.Resolve();
            }));

            // The optional animation starts after the 4-second timer is scheduled; it does not
            // delay the promise.
            if (animation) SpineModel.PlayAnimation("wudi", false, true);
            return p;
        }
    }
}

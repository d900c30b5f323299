/*
 * Runs the body of a sword-wielding boss. Each public AbilityN method plays Spine animations,
 * moves or teleports the body and spawns bullets, lasers, rain or guards, then returns a promise
 * that a caller can chain. Shared state links the methods: showRain gates a single rain coroutine,
 * movement holds the timer of a timed move that Idle cancels, Invincibles collects the guard
 * objects that ClearGuardBullets removes, and lasers plus _minusAngle are built to 16 entries by
 * Wakeup and then read by the laser sweeps. Awake caches child points and components, and Start
 * equips the weapon and records _startPosition. Stop tears down tweens, coroutines, danmaku, rain
 * and guards, and damage is handed on to the controller's phase logic.
 */
using Promises;
using System.Collections;
using System.Collections.Generic;
using Rebellion.Item;
using Rebellion.Abilities;
using Rebellion.Danmaku;
using Rebellion.AssetBundles;
using UnityEngine;
using DG.Tweening;
using Utils;
using Geometry;

namespace Rebellion
{
    /// <summary>
    /// These attributes make Unity add the three components whenever this one is added, so the
    /// GetComponent calls in Awake find them.
    /// </summary>
    [RequireComponent(typeof(AbilityCmp))]
    [RequireComponent(typeof(InputCmp))]
    [RequireComponent(typeof(WeaponCmp))]
    public class SwordmanBodyController : BossOrganController
    {
        /// <summary>
        /// Speed in units per second, used by both Move overloads after it is multiplied by
        /// speedScale.
        /// </summary>
        public float MovementSpeed = 12;
        /// <summary>
        /// Melee uses this as the extra horizontal gap beyond the target's half width when it picks
        /// where to land.
        /// </summary>
        public float AttackRange = 6f;

        /// <summary>
        /// Ability0 uses half of this vector as the acceleration term of its flight curve. Only z
        /// is non-zero, so the curve bends the body along z while x and y go straight to the goal.
        /// </summary>
        private readonly Vector3 radialAnimCount = new Vector3(0, 0, 50);// 旋转方向及速度

        /// <summary>
        /// Guard objects from SpawnGuardBullet. ClearGuardBullets deactivates every entry and then
        /// empties the list.
        /// </summary>
        private List<GameObject> Invincibles = new List<GameObject>();

        /// <summary>
        /// Spawn point of Ability0's sword, found under the Model child in Awake.
        /// </summary>
        private Transform _bullet1; // temp data for current effect
        private Transform _bullet2;
        /// <summary>
        /// Chop spawns its thinker and casts its ability at this point.
        /// </summary>
        private Transform _chopPoint;

        private Rigidbody2D _rigidbody2d;
        private WeaponCmp _weaponCmp;
        private AbilityCmp _abilityCmp;
        private InputCmp _inputCmp;
        /// <summary>
        /// Set through the Boss setter. Most methods dereference it, so it must be a
        /// SwordmanController before any ability runs.
        /// </summary>
        private SwordmanController _swordmanCtrl;

        /// <summary>
        /// Danmaku component on this object, played with pattern indices by Fire, Ability5 and
        /// Ability6.
        /// </summary>
        private Rebellion.Danmaku.DanmakuCmp _voice; // voice

        private ShieldCmp _shieldCmp;

        /// <summary>
        /// Wakeup replaces this with 16 lasers: the first entry plus 15 rotated clones of it.
        /// </summary>
        public LaserBulletCmp[] lasers;

        /// <summary>
        /// Origin of every laser indicator and aimed shot. Its height is also the basis for where
        /// rain spawns.
        /// </summary>
        public Danmaku.DanmakuCmp topDanmaku;

        public override BossController Boss
        {
            get { return _swordmanCtrl; }
            // The `as` cast turns any controller that is not a SwordmanController into null.
            set { _swordmanCtrl = value as SwordmanController; }
        }

        public override Health2 Stats
        {
            // Reads through the controller, so this needs Boss to be set first.
            get { return _swordmanCtrl.Stats; }
        }

        /// <summary>
        /// World position captured at the end of Start. ReturnToSpawn teleports back here.
        /// </summary>
        private Vector3 _startPosition;

        /// <summary>
        /// Unit direction of each laser. Entry i is Vector2.right turned by -12*i degrees, matching
        /// the rotation of lasers[i]. Wakeup builds it.
        /// </summary>
        private Vector2[] _minusAngle;

        #region 里
        /// <summary>
        /// Collider2D on Model/Body. EnableBodyCol toggles it, and Wakeup turns it off.
        /// </summary>
        private Collider2D _bodyCol;

        /// <summary>
        /// 降雨开关
        /// </summary>
        bool showRain = false;

        /// <summary>
        /// Delay coroutine of the timed Move. It is kept so that a newer move or Idle can stop it
        /// before it calls Idle late.
        /// </summary>
        Coroutine movement = null;


        //开启体术的碰撞体
        public void EnableBodyCol(bool enable)
        {
            // Enabling the collider also plays idle3. Disabling it leaves the current animation
            // running.
            _bodyCol.enabled = enable;
            if (enable)
            {
                SpineModel.PlayAnimation("idle3", false, true);
            }
        }



        /// <summary>
        /// 技能1：切换位置并释放宇宙大剑
        /// </summary>
        public IPromise2 Ability0()
        {
            // Plays attack5. On its event, the sword is spawned at _bullet1 and aimed at the
            // player, or to the right if there is none. Then the body flies a curve to a random
            // point in the move area over 0.5 s, plays attack7, idles, and resolves 0.5 s later.
            // The promise resolves only when attack7 reports true.
            var promise = new Promise();
            var target = Boss.PlayerUnit;
            if (target)
            {
                // Facing is set before the wind-up so the body turns toward the player.
                SpineModel.Flip(target.transform.position - transform.position);
            }

            SpineModel.PlayAnimationWithEvent("attack5", delegate
            {
                BulletData data = ConfigManager.Instance.GetBulletData(16001);
                var bullet = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(data.Prefab, data.Id, UnitCmp.Controller.Data.Team, _bullet1.position);
                bullet.Owner = UnitCmp.Controller.Data;
                StarSystemBulletCmp sword = bullet.GetComponent<StarSystemBulletCmp>();
                sword.ActiveMoonCount = sword.MaxMoonBulletCount;//大剑往前走之前先配置好大剑带的小星星
                sword.Damage = 3f;//大剑的伤害

                // The target is read again at event time, because the player may have moved or
                // gone during the wind-up.
                target = Boss.PlayerUnit;
                if (target)
                {
                    sword.StartMoveBullet(target.transform.position - sword.transform.position);//状态机只有大剑没死就会贴着主角走
                }
                else
                {
                    sword.StartMoveBullet(Vector2.right);
                }

                sword.AdjustShadowPosition(0.75f);
                var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(bullet.Data);

                // The split-light interval is 0.6 while the controller is engaged and 1 otherwise.
                // If the ability is not found, this step is skipped.
                var sword_light_split = _abilityCmp.GetAbilityByName("sword_light_split");//大剑一直会释放碎光波
                if (sword_light_split != null)
                {
                    if (_swordmanCtrl.IsEngaged)
                    {
                        sword_light_split.SetSpecialValue("interval", 0.6f);
                    }
                    else
                    {
                        sword_light_split.SetSpecialValue("interval", 1);
                    }
                }

                // Both events share the same pooled args, which are released right after.
                _abilityCmp.ForEach(ab => ab.RaiseEvent(Abilities2.Ability09, eventArgs));
                GetComponent<UnitModifierCmp>().ForEach(mod => mod.RaiseEvent(ModifierTokens.TokenSierra, eventArgs));
                bullet.GetComponent<UnitModifierCmp>().EnableOrdinalModifier();

                // eventArgs goes back to the pool right after both events, so handlers must not
                // keep it.
                ObjectPool<UnitEventArgs>.Release(eventArgs);

                // Rect is a struct, so shifting rct into world space leaves the controller's
                // MoveSpace unchanged.
                var rct = _swordmanCtrl.MoveSpace;
                var from = transform.position;//开始位置
                const float MOVINGDURRATION = 0.5f; //移动的活动时间

                rct.position += (Vector2)_swordmanCtrl
                    .transform
                    .position;//这个时候的rct是以世界坐标计量的

                // Each axis is drawn uniformly within the world-space move area.
                var to = new Vector2(Random.Range(rct.xMin, rct.xMax),
                    Random.Range(rct.yMin, rct.yMax));  //移动到这个值
                var accel = 0.5f * radialAnimCount;// 旋转方向及速度  可控制左右逆时针 和快慢
                var disp = (Vector3)to - from;

                // v0 is chosen so the curve ends exactly at to when t is 0.5: from + disp -
                // accel*0.25 + accel*0.25 = to. The extra z term is -12.5t + 25t². For example, at
                // t 0.25 it gives -3.125 + 1.5625 = -1.5625, and it is back to 0 at t 0.5.
                var v0 = disp / MOVINGDURRATION - accel * MOVINGDURRATION;
                var t = 0f;

                // The condition delegate advances the curve and always returns false, so this step
                // ends by the 0.5 s timeout. The second delegate then snaps the body exactly onto
                // to, removing any frame-timing drift.
                StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, MOVINGDURRATION, delegate
                {
                    // Position is sampled before t advances, so the first frame sits exactly at
                    // from.
                    transform.position = from + v0 * t + accel * t * t;
                    t += Time.deltaTime;
                    return false;
                }, delegate
                {
                    transform.position = to;
                    SpineModel.PlayAnimation("attack7", false, true).Then(result =>
                    {
                        
                        if (result)
                        {
                            Idle();
                            StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, delegate ()
                            {
                                promise.Resolve();
                            }));
                        }

                    });
                }));

            });
            return promise;
        }

        public IPromise2 Ability1()
        {
            // Five preset offsets relative to the controller's transform. They are shuffled so
            // each call picks a random one.
            var positions = new[] {
                _swordmanCtrl.position1,
                _swordmanCtrl.position2,
                _swordmanCtrl.position3,
                _swordmanCtrl.position4,
                _swordmanCtrl.position5
            };

            //打乱顺序
            RandomHelper.Shuffle(positions);

            int blinkCount = 1;

            // blinkCount is 1, so only the first of the five shuffled offsets is used. Each call
            // blinks to one random preset position.
            var steps = new System.Func<IPromise2>[blinkCount];

            // This is the danmaku pattern index that Fire plays: 4 while engaged (blinkCount*4)
            // and 0 otherwise.
            int count = 0;

            if (_swordmanCtrl.IsEngaged)
            {
                count = (blinkCount * 4);
            }

            for (int i = 0; i < blinkCount; i++)
            {
                // Each step captures its own world-space target, which is the offset plus the
                // controller's current position.
                Vector2 nextPos = positions[i] + (Vector2)_swordmanCtrl.transform.position;
                steps[i] = delegate
                {
                    return Promise.Sequence(
                        () => Blink(nextPos),
                        () => Fire(10, count)
                        );
                };
            }
            // Promise.Sequence calls each step factory only after the previous promise resolves.
            return Promise.Sequence(steps);
        }


        private IPromise2 Blink(Vector2 pos)
        {
            // Plays attack2, waits 0.2 s, teleports to pos, plays attack10, then idles and
            // resolves. If either animation reports false, the chain stops and the promise stays
            // pending.
            var promise = new Promise();

            SpineModel.PlayAnimation("attack2", forceStop: true).Then(isDone =>
            {
                if (!isDone) return;
                // On firing an appearance
                StartCoroutine(CoroutineExtensions.YieldDelay(this, .2f, delegate
                {
                    transform.position = pos;
                    SpineModel.PlayAnimation("attack10", forceStop: true).Then(ok =>
                    {
                        if (!ok) return;
                        Idle();
                        promise.Resolve();
                    });
                }));

            });

            return promise;
        }
        private IPromise2 Melee()
        {

            // Plays attack2 and waits 0.5 s, then teleports beside the player at AttackRange past
            // either edge of the player's bounds. For example, with a target rect centred at x 10,
            // width 2 and AttackRange 6, the candidates are x 3 and x 17. A body at x 5 is nearer
            // to 3, so it lands there if 3 lies inside the move area.
            var promise = new Promise();
            SpineModel.PlayAnimation("attack2", forceStop: true).Then(isDone =>
            {
                if (!isDone) return;
                // On firing an appearance
                StartCoroutine(CoroutineExtensions.YieldDelay(this, .5f, delegate
                {
                    var target = _swordmanCtrl.PlayerUnit;
                    if (target)
                    {
                        var targetModel = target.GetComponent<ModelCmp>();
                        var moveSpace = _swordmanCtrl.MoveSpace;
                        // The copy of MoveSpace is moved into world space so Contains can be
                        // tested against world points.
                        moveSpace.position += (Vector2)_swordmanCtrl.transform.position;

                        var targetRect = GeometryUtil.ToRect(targetModel.RootBounds);

                        var leftPoint = targetRect.center;
                        leftPoint.x -= targetRect.width / 2 + AttackRange;

                        var rightPoint = targetRect.center;
                        rightPoint.x += targetRect.width / 2 + AttackRange;

                        var toLeft = leftPoint - (Vector2)transform.position;
                        var toRight = rightPoint - (Vector2)transform.position;

                        var leftSqr = toLeft.sqrMagnitude;
                        var rightSqr = toRight.sqrMagnitude;


                        var layout = MapSystem.Instance2.Layout;
                        bool leftInside = moveSpace.Contains(leftPoint);
                        bool rightInside = moveSpace.Contains(rightPoint);


                        // Prefers the nearer point that lies inside the world-space move area and
                        // falls back to the other one. A tie in distance goes to rightPoint.
                        if (leftSqr < rightSqr && leftInside)
                        {
                            transform.position = leftPoint;
                        }
                        else if (leftSqr >= rightSqr && rightInside)
                        {
                            transform.position = rightPoint;
                        }
                        else if (leftInside)
                        {
                            transform.position = leftPoint;
                        }
                        else if (rightInside)
                        {
                            transform.position = rightPoint;
                        }
                        else // 极端条件下前后安全点都不可行
                        {
                            // Fallback when neither side fits: position5 is applied in local
                            // coordinates, like the Ability1 offsets.
                            transform.localPosition = _swordmanCtrl.position5;

                        }
                    }
                    else // 极端条件下没有目标对象
                    {
                        // With no player, the same local fallback position is used.
                        transform.localPosition = _swordmanCtrl.position5;
                    }

                    SpineModel.PlayAnimation("attack10", forceStop: true).Then(ok =>
                    {
                        if (!ok) return;
                        Idle();
                        promise.Resolve();
                    });
                }));
            });
            return promise;
        }
        /// <summary>
        /// 移动到左边
        /// </summary>
        private IPromise2 ReturnToStart()
        {
            // Same teleport pattern as Melee, landing at local position1. This one resolves after
            // attack10 whatever its result, because ok is not checked.
            var promise = new Promise();
            SpineModel.PlayAnimation("attack2", forceStop: true).Then(isDone =>
            {
                if (!isDone) return;
                // On firing an appearance
                StartCoroutine(CoroutineExtensions.YieldDelay(this, .5f, delegate
                {
                    transform.localPosition = _swordmanCtrl.position1;//忘局部坐标设置的值 移动到左边


                    SpineModel.PlayAnimation("attack10", forceStop: true).Then(ok =>
                    {
                        Idle();
                        promise.Resolve();
                    });
                }));
            });
            return promise;
        }
        private IPromise2 ReturnToSpawn()
        {
            // Same teleport pattern, landing at the world _startPosition recorded in Start. It
            // resolves after attack10 whatever its result.
            var promise = new Promise();
            SpineModel.PlayAnimation("attack2", forceStop: true).Then(isDone =>
            {
                if (!isDone) return;
                // On firing an appearance
                StartCoroutine(CoroutineExtensions.YieldDelay(this, .5f, delegate
                {
                    transform.position = _startPosition;//回到出生点准备技能

                    SpineModel.PlayAnimation("attack10", forceStop: true).Then(ok =>
                    {
                        Idle();
                        promise.Resolve();
                    });
                }));
            });
            return promise;
        }
        /// <param name="eff">特效</param>
        /// <param name="cannonCount">大炮数量</param>
        private IPromise2 Fire(int eff, int cannonCount)
        {
            // Plays attack4 and fires _voice pattern cannonCount on its event. It idles and
            // resolves only when the animation reports true.
            var promise = new Promise();

            SpineModel.PlayAnimationWithEvent("attack4", delegate
            {
                _voice.Play(cannonCount);
            }, true).Then(result =>
            {
                if (!result) return;

                Idle();
                promise.Resolve();
            });
            return promise;
        }

        private void SpawnRain()
        {
            // Splits MoveSpace's width into 5 lanes centred on the current room. For example, a
            // room centred at x 0 with a move width of 20 gives step 4 and left -10, so lane 0
            // spans -10 to -6.2 and lane 4 spans 6 to 10. A sixth bullet drops over the player.
            Rect area = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds;
            Vector2 center = area.center;
            int count = 5;
            float halfWidth = _swordmanCtrl.MoveSpace.width / 2f;
            float step = _swordmanCtrl.MoveSpace.width / count;
            float left = center.x - halfWidth;
            float y = topDanmaku.transform.position.y;
            // Rain spawns 2 units above topDanmaku.
            y += 2f;

            BulletData data = ConfigManager.Instance.GetBulletData(16003);
            // count + 1 bullets are spawned: one per lane plus the one aimed at the player.
            UnitController[] bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(data.Prefab, data.Id, UnitKind.Creep, Vector2.zero, count + 1);
            for (int i = 0; i < bullets.Length; i++)
            {
                // All bullets start inactive so none shows before its own delay.
                bullets[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < count; i++)
            {
                float min = left + i * step;
                float max = min + step;
                if (i != count - 1)
                {
                    // Every lane except the last is trimmed by 0.2, which keeps a gap between
                    // neighbouring drops. The last lane reaches the right edge.
                    max -= 0.2f;
                }

                var pos = new Vector2(Random.Range(min, max), y);
                var unit = bullets[i];
                unit.transform.position = pos;
                // A z rotation of 270 degrees points the bullet down, matching the Vector2.down it
                // is launched with.
                unit.transform.rotation = Quaternion.Euler(0f, 0f, 270f);
                var bullet = unit.GetComponent<BulletCmp>();
                unit.Owner = _swordmanCtrl.Unit.Controller.Data;
                bullet.Damage = 3f;

                // Activation and launch share the same random delay, so the indicator always leads
                // the launch by exactly 0.5 s.
                float delay = Random.Range(0f, 1f);
                StartCoroutine(CoroutineExtensions.YieldDelay(this, delay, delegate
                {
                    unit.gameObject.SetActive(true);
                    ShowLaserIndicator(pos, Vector2.down, 0.5f, 40f, 0.3f);
                }));
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f + delay, delegate
                {
                    bullet.StartMoveBullet(Vector2.down);
                }));
            }

            // 最后一颗落在玩家头上
            UnitController last = bullets[count];
            // With no player, the sixth bullet stays inactive.
            if (Boss.PlayerUnit == null)
            {
                return;
            }

            Vector3 targetPos = Boss.PlayerUnit.transform.position;
            // x comes from the player and y from the rain row.
            targetPos.y = y;
            last.transform.position = targetPos;
            last.transform.rotation = Quaternion.Euler(0f, 0f, 270f);
            var lastBullet = last.GetComponent<BulletCmp>();
            last.Owner = _swordmanCtrl.Unit.Controller.Data;
            last.gameObject.SetActive(true);
            ShowLaserIndicator(targetPos, Vector2.down, 0.5f, 40f, 0.3f);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, delegate
            {
                lastBullet.StartMoveBullet(Vector2.down);
            }));
        }

        public IPromise2 Ability2()
        {
            var promise = new Promise();
            if (showRain)
            {
                // If rain is already running, it resolves at once without starting another loop.
                promise.Resolve();
            }
            else
            {
                StartPlayRain();
                // Resolves right after starting rain. The loop keeps going until StopRain or Stop.
                promise.Resolve();
            }
            return promise;
        }

        private IEnumerator RainLoop()
        {
            // The flag is set before the first yield, so it is already true when StartCoroutine
            // returns to StartPlayRain.
            showRain = true;
            while (showRain)
            {
                yield return new WaitForSeconds(2.5f);
                // If StopRain runs during the wait, this call still spawns one more wave before
                // the loop exits. Stop avoids that because StopAllCoroutines ends the loop at
                // once.
                SpawnRain();
            }
        }

        private void StopRain()
        {
            showRain = false;
        }

        public void StartPlayRain()
        {
            // This guard keeps a second rain loop from starting.
            if (showRain)
            {
                return;
            }
            StartCoroutine(RainLoop());
        }

        public IPromise2 Ability3()
        {
            var promise = new Promise();

            // Runs Melee and then Chop. It idles and resolves once both have resolved.
            Promise.Sequence(() => Melee(), () => Chop()).Then(() =>
            {
                Idle();
                promise.Resolve();
            });

            return promise;
        }

        public IPromise2 Ability4()
        {
            // Without a player, the bullet spawns 12 units above the room's centre.
            Vector2 pos = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
            pos.y += 12f;

            UnitController target = Boss.PlayerUnit;
            if (target)
            {
                Vector3 away = transform.position - target.transform.position;
                // The bullet spawns 8 units from the player on the boss's side. For example, with
                // the player at (0,0) and the boss at (3,4), the direction is (0.6,0.8) and the
                // spawn point is (4.8,6.4).
                pos = target.transform.position + away.normalized * 8f;
            }

            BulletData data = ConfigManager.Instance.GetBulletData(16056);
            UnitController unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(data.Prefab, data.Id, UnitCmp.Controller.Data.Team, pos);
            unit.Owner = UnitCmp.Controller.Data;

            BulletCmp bullet = unit.GetComponent<BulletCmp>();
            bullet.Damage = 3f;
            if (target)
            {
                bullet.StartMoveBullet(target.transform.position - bullet.transform.position);
            }
            else
            {
                bullet.StartMoveBullet(Vector2.right);
            }
            bullet.AdjustShadowPosition(0.75f);

            var promise = new Promise();
            // The body follows the thrown bullet: after attack2 it teleports to wherever the
            // bullet is now.
            SpineModel.PlayAnimation("attack2", false, true).Then(isDone =>
            {
                if (!isDone) return;

                transform.position = bullet.transform.position;
                SpineModel.PlayAnimation("attack10", false, true).Then(ok =>
                {
                    // On the attack event, the bullet's move component is exited, danmaku pattern
                    // 1 plays from the bullet, and the bullet is hidden. The promise resolves 2.5
                    // s after the attack animation completes.
                    SpineModel.PlayAnimationWithEvent("attack", delegate
                    {
                        int index = 1;
                        bullet.GetComponent<BaseMove>().OnExit();
                        bullet.GetComponent<Danmaku.DanmakuCmp>().Play(index);
                        bullet.GetComponent<HideBullet>().Hide();
                    }, true).Then(done =>
                    {
                        if (!done) return;

                        Idle();
                        StartCoroutine(CoroutineExtensions.YieldDelay(this, 2.5f, delegate
                        {
                            promise.Resolve();
                        }));
                    });
                });
            });
            return promise;
        }

        public IPromise2 Ability5()
        {
            var promise = new Promise();
            // The animation and _voice pattern 5 start together. The promise resolves after a
            // fixed 2 s, no matter how the animation ends.
            SpineModel.PlayAnimation("attack8", false, true);
            _voice.Play(5);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, delegate
            {
                promise.Resolve();
            }));
            return promise;
        }

        public IPromise2 Ability6()
        {
            var promise = new Promise();
            // Clears this team's bullets and then lays a 4 by 4 staggered grid of guards from the
            // world-space bottom-left of the move area. The body returns to start and loops
            // attack11 with pattern 6. It idles and resolves after 15 s, the same as the guards'
            // despawn delay.
            Singleton<UnitSpawnRoot>.Instance.KillBulletsOfType(UnitCmp.Team);

            Rect rect = _swordmanCtrl.MoveSpace;
            rect.position += (Vector2)_swordmanCtrl.transform.position;
            Vector2 origin = rect.min;

            int columns = 4;
            int rows = 4;
            float spacingX = 7.6f;
            float spacingY = 6.2f;
            float rowOffset = spacingX / 2f;

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < columns; col++)
                {
                    Vector2 rowStart = origin + new Vector2(0f, row * spacingY);
                    // Odd rows are shifted by half a column. For example, row 1 sits 6.2 up with
                    // columns at x offsets 3.8, 11.4, 19 and 26.6.
                    if (row % 2 != 0)
                    {
                        rowStart.x += rowOffset;
                    }
                    SpawnGuardBullet(rowStart + new Vector2(col * spacingX, 0f));
                }
            }

            ReturnToStart().Then(() =>
            {
                _voice.Play(6);
                SpineModel.PlayAnimation("attack11", true, true);
            });

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 15f, delegate
            {
                Idle();
                promise.Resolve();
            }));
            return promise;
        }

        private void SpawnGuardBullet(Vector2 position)
        {
            // Spawns one guard from a recycle bin and tracks it in Invincibles. The guard grows
            // from 0.2 to full scale over 1 s after a 2 s delay and despawns after 15 s.
            string path = "weapon/BossSwordGuard_bullet5";
            GameObject prefab = AssetBundleManager.LoadAsset<GameObject>(path);
            // The recycle bin is registered only the first time this path is used. Later calls
            // reuse it.
            if (TrashMan.recycleBinForGameObjectName(path) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
            }

            GameObject guard = TrashMan.spawn(path, default(Vector3), default(Quaternion));
            Invincibles.Add(guard);
            guard.transform.position = position;
            guard.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
            guard.transform.DOScale(Vector3.one, 1f).SetDelay(2f);
            TrashMan.despawnAfterDelay(guard, 15f);

            for (int i = 0; i < guard.transform.childCount; i++)
            {
                Transform child = guard.transform.GetChild(i);
                IBulletTarget unitSetter = child.GetComponent<IBulletTarget>();
                if (unitSetter != null)
                {
                    // Children without IBulletTarget are logged but still get their owner, damage
                    // and shadow set below, so each child needs UnitController, BulletCmp and
                    // Collider2D.
                    unitSetter.SetUnit(16101, UnitKind.Creep);
                }
                else
                {
                    Debug.LogError("ISetUnitCmp null");
                }

                child.GetComponent<UnitController>().Owner = Unit.Controller.Data;
                BulletCmp bullet = child.GetComponent<BulletCmp>();
                bullet.Damage = 3f;
                bullet.AdjustShadowPosition(0.75f);
                // Colliders stay off until the 2 s delay, so guards cannot collide before they
                // start to grow.
                child.GetComponent<Collider2D>().enabled = false;
            }

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, delegate
            {
                for (int i = 0; i < guard.transform.childCount; i++)
                {
                    guard.transform.GetChild(i).GetComponent<Collider2D>().enabled = true;
                }
            }));
        }

        private void ClearGuardBullets()
        {
            for (int i = 0; i < Invincibles.Count; i++)
            {
                // Guards are deactivated instead of despawned, and the list is emptied for the
                // next Ability6.
                Invincibles[i].SetActive(false);
            }
            Invincibles.Clear();
        }

        public IPromise2 Ability7()
        {
            // Clears bullets and rain, then teleports to spawn. From there it runs the 16 laser
            // sweeps, topDanmaku pattern 0 and six aimed shots, and after 15 s it restarts rain
            // and resolves.
            var promise = new Promise();
            Singleton<UnitSpawnRoot>.Instance.KillBulletsOfType(UnitCmp.Team);
            StopRain();

            ReturnToSpawn().Then(() =>
            {
                StartLaserSweeps();
                topDanmaku.Play(0);
                StartCoroutine(AimedShotLoop());
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 15f, delegate
                {
                    StartPlayRain();
                    promise.Resolve();
                }));
            });
            return promise;
        }

        private IEnumerator AimedShotLoop()
        {
            // Six shots, one every 2 s, about 12 s in all. A shot is skipped when there is no
            // player, but it still counts.
            int remaining = 6;
            while (remaining > 0)
            {
                yield return new WaitForSeconds(2f);

                UnitController target = Boss.PlayerUnit;
                if (target)
                {
                    Vector3 dir = target.transform.position - topDanmaku.transform.position;
                    topDanmaku.SetDirect(2, dir);
                    topDanmaku.Play(2);
                }
                remaining--;
            }
        }

        private void StartLaserSweeps()
        {
            for (int i = 0; i < lasers.Length; i++)
            {
                LaserBulletCmp laser = lasers[i];
                // Start delays are 0.5, 0.6 and so on up to 2.0 s for the 16 lasers, so they fire
                // in a ripple.
                float delay = i * 0.1f + 0.5f;
                StartCoroutine(LaserSweep(delay, laser, 5, 2.5f, i));
            }
        }

        private IEnumerator LaserSweep(float delay, LaserBulletCmp laser, int times, float interval, int index)
        {
            // Waiting delay - 0.5 lets the 0.5 s indicator finish exactly when the laser first
            // fires.
            yield return new WaitForSeconds(delay - 0.5f);

            ShowLaserIndicator(_minusAngle[index], 0.5f, 20f, 0.15f);
            yield return new WaitForSeconds(0.5f);

            laser.transform.localEulerAngles = new Vector3(0f, 0f, -12f * index);
            laser.StartLife();
            // With delay at most 2.0 and interval 2.5, the floor is 0, so times stays 5. That
            // gives 1 initial fire plus 5 loop fires, ending by delay + 12.5 s, which is within
            // Ability7's 15 s.
            times -= Mathf.FloorToInt(delay / interval);

            bool shifted = true;
            while (times > 0)
            {
                yield return new WaitForSeconds(interval - 0.5f);

                Vector2 dir = _minusAngle[index];
                if (shifted)
                {
                    // The indicator is turned by the same -6 degrees the laser uses below, so it
                    // previews the next shot. shifted starts true, so the first repeat is shifted
                    // and the shots then alternate.
                    dir = GeometryUtils.RotateVector2(dir, -6f);
                }
                ShowLaserIndicator(dir, 0.5f, 20f, 0.15f);
                yield return new WaitForSeconds(0.5f);

                times--;
                Vector3 angles = new Vector3(0f, 0f, -12f * index);
                if (shifted)
                {
                    angles = new Vector3(0f, 0f, -12f * index - 6f);
                }
                laser.transform.localEulerAngles = angles;
                laser.StartLife();
                shifted = !shifted;
            }
        }

        private GameObject SpawnLaserIndicator(float width, out LaserIndicator indicator)
        {
            // Uses the same bin registration as SpawnGuardBullet. The LineRenderer gets the same
            // width at both ends, and the indicator component is returned through out.
            string path = "weapon/LaserIndicator";
            GameObject prefab = AssetBundleManager.LoadAsset<GameObject>(path);
            if (TrashMan.recycleBinForGameObjectName(path) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
            }

            GameObject indicatorGo = TrashMan.spawn(path, default(Vector3), default(Quaternion));
            indicator = indicatorGo.GetComponent<LaserIndicator>();
            LineRenderer line = indicatorGo.GetComponent<LineRenderer>();
            line.startWidth = width;
            line.endWidth = width;
            return indicatorGo;
        }

        private void ShowLaserIndicator(Vector2 direction, float duration, float length, float width = 0.15f)
        {
            LaserIndicator indicator;
            GameObject indicatorGo = SpawnLaserIndicator(width, out indicator);

            // The indicator starts at topDanmaku and faces direction. It despawns once
            // ShowLaserPath's promise resolves.
            indicatorGo.transform.position = topDanmaku.transform.position;
            indicator.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            indicator.ShowLaserPath(length, duration, null).Then(() => TrashMan.despawn(indicatorGo));
        }

        private void ShowLaserIndicator(Vector2 position, Vector2 direction, float duration, float length, float width = 0.15f)
        {
            LaserIndicator indicator;
            GameObject indicatorGo = SpawnLaserIndicator(width, out indicator);

            // Only x is kept from position, because y is forced to topDanmaku's height. The 2-unit
            // lift SpawnRain passes in is overwritten here.
            position.y = topDanmaku.transform.position.y;
            indicatorGo.transform.position = position;
            indicator.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            indicator.ShowLaserPath(length, duration, null).Then(() => TrashMan.despawn(indicatorGo));
        }

        private IPromise2 Chop()
        {
            var promise = new Promise();

            var target = Boss.PlayerUnit;
            if (target)
            {
                SpineModel.Flip(target.transform.position - transform.position);
            }

            var chopAbility = _abilityCmp.GetAbilityByName("chop_ability");

            // Counts attack3 events through the closure. The first event spawns a thinker with
            // modifier_attention for 0.3 s, and every later event shakes the camera and casts
            // chop_ability at _chopPoint.
            int att_index = 0;
            // enter attact animation
            SpineModel.PlayAnimationWithEvent("attack3", delegate
            {
                if (att_index == 0)
                {
                    target = Boss.PlayerUnit;
                    if (target)
                    {
                        SpineModel.Flip((target.transform.position - transform.position));
                    }

                    var thinker = UnitSpawnMgr.Instance.CreateThinker
                        (Unit.Controller.Data, _chopPoint.position);

                    var modifier = chopAbility.CreateModifier(Unit.Controller.Data, thinker, "modifier_attention");

                    UnitSpawnMgr.Instance.InitThinker(thinker, modifier, .3f, null);

                }
                else
                {
                    CameraController.Instance.Shake(2, 5, 3, 0.2f, CameraController.ShakeType.Rotation);
                    _inputCmp.CastAbilityOnPosition(chopAbility, _chopPoint.position);
                }

                att_index++;
            }, true).Then(result =>
            {
                // Resolves only when attack3 reports true.
                if (result)
                {
                    promise.Resolve();
                }
            });

            return promise;
        }
        #endregion
        #region

        /// <summary>
        /// Manipulate moving direction and animation
        /// </summary>
        public void Move(Vector2 dir, float speedScale = 1, bool showAnime = false)
        {
            SpineModel.Flip(dir);
            if (showAnime)
                SpineModel.PlayAnimation("move", true, true);
            // Sets a lasting velocity with no timer. It holds until Idle or another Move changes
            // it.
            _rigidbody2d.velocity = dir.normalized * MovementSpeed * speedScale;
        }

        public IPromise2 Move(float duration, Vector2 dir, float speedScale = 1, bool showAnime = false)
        {
            var promise = new Promise();

            SpineModel.Flip(dir);
            if (showAnime)
                SpineModel.PlayAnimation("move", true, true);
            // speedScale scales speed, not time. For example, speedScale 0.5 with MovementSpeed 12
            // gives 6 units/s. duration is how long the move lasts before Idle.
            _rigidbody2d.velocity = dir.normalized * MovementSpeed * speedScale;

            if (movement != null)
            {
                // Stopping the old timer keeps an earlier move from calling Idle in the middle of
                // this one.
                StopCoroutine(movement);
            }

            movement = StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, delegate
            {
                Idle(showAnime);
                promise.Resolve();
            }));

            return promise;
        }

        /// <summary>
        /// Cancels any pending move timer, optionally plays idle, and zeroes velocity.
        /// </summary>
        public void Idle(bool showAnime = true)
        {
            if (movement != null)
            {
                StopCoroutine(movement);
            }
            if (showAnime)
                SpineModel.PlayAnimation("idle", true, true);
            _rigidbody2d.velocity = Vector2.zero;
        }
        public IPromise2 Wakeup()
        {
            var promise = new Promise();

            // Plays idle2 and builds the 16-laser fan if it is not built yet. It disables the body
            // collider and resolves after 1 s.
            SpineModel.PlayAnimation("idle2", true, true);

            int mixedLaserSize = 16;

            // Rebuilds only when the array is not yet 16 long, so later calls skip the cloning and
            // the topDanmaku Init.
            if (lasers.Length != mixedLaserSize)
            {
                var laserTemplate = lasers[0].gameObject;
                var firstLaser = lasers[0];

                lasers = new LaserBulletCmp[mixedLaserSize];
                lasers[0] = firstLaser;

                laserTemplate.transform.localEulerAngles = Vector3.zero;

                _minusAngle = new Vector2[mixedLaserSize];
                _minusAngle[0] = Vector2.right;

                for (int i = 1; i < mixedLaserSize; i++)
                {
                    var clone = Instantiate(laserTemplate);
                    clone.transform.parent = laserTemplate.transform.parent;
                    clone.transform.localScale = Vector3.one;
                    clone.transform.localPosition = Vector3.zero;

                    lasers[i] = clone.GetComponent<LaserBulletCmp>();
                    // Clone i is rotated by -12*i degrees. For example, i 15 gives -180, so the 16
                    // lasers cover 0 to -180 in 12 degree steps.
                    clone.transform.localEulerAngles = new Vector3(0, 0, -1 * 12 * i);

                    // Each direction mirrors its clone's rotation. LaserSweep uses these for
                    // indicator directions.
                    _minusAngle[i] = GeometryUtils.RotateVector2(Vector2.right, -1 * 12 * i);
                }


                for (int i = 0; i < lasers.Length; i++)
                {
                    var laser = lasers[i];
                    if (laser == null)
                    {
                        Debug.LogError("lase is null," + i);
                        continue;
                    }

                    InitLaser(laser);


                }
                topDanmaku.Init(Unit.Controller.Data);
            }

            EnableBodyCol(false);

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, delegate ()
            {
                promise.Resolve();
            }));

            return promise;
        }

        void InitLaser(LaserBulletCmp laser)
        {
            // The laser is kept after its life ends, so LaserSweep can call StartLife on the same
            // object again.
            laser.DiscardAfterDead = false;
            laser.SetUnit(16102, UnitCmp.Controller.Data.Team);
            laser.Controller.Owner = UnitCmp.Controller.Data;
            laser.InitLifeTime();
            laser.Damage = 3;

        }

        /// <summary>
        /// Get called by Initialize. Prefered to override this instead of Awake
        /// because of some animation data may requires the "Start(void)" function
        /// of the unit has to be ran first
        /// </summary>
        protected override void Start()
        {
            base.Start();

            SpineModel.PlayAnimation("idle", true, true);

            DamageSource = new DamageInfo(4, 0, false, DamageKind.Normal, true);

            // initial guy's blood
            HurtCmp.HealthComponent = _swordmanCtrl.Health;

            Damage2 damage = new Damage2(4);

            UnitCmp.Controller.Data.AddComponent(damage);

            WeaponController weaponController = GetComponentInChildren<WeaponController>();
            WeaponData weaponData = ConfigManager.Instance.GetCreepWeaponData(25014);
            WeaponItem weapon = _weaponCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);

            // equip weapon
            weaponController.Init(weapon, UnitCmp.Controller.Data);
            _weaponCmp.EquipWeapon(weapon, 0);

            // Recorded after base.Start and the weapon setup. ReturnToSpawn returns here.
            _startPosition = transform.position;

        }
        protected override void Awake()
        {
            base.Awake(); //调用boss本身做的awake

            var model = transform.Find("Model"); //得到转身的动画物体

            // Spawn and cast points are looked up under the Model child. The hierarchy must
            // contain Model with Bullet1, Bullet2, ChopPoint and Body.
            _bullet1 = model.Find("Bullet1"); //得到枪口位置
            _bullet2 = model.Find("Bullet2");
            _chopPoint = model.Find("ChopPoint");

            _rigidbody2d = GetComponent<Rigidbody2D>(); //自己身上的刚体
            _weaponCmp = GetComponent<WeaponCmp>();
            _abilityCmp = GetComponent<AbilityCmp>();
            _inputCmp = GetComponent<InputCmp>();
            _shieldCmp = GetComponent<ShieldCmp>();//盔甲


            _voice = GetComponent<Danmaku.DanmakuCmp>();

            _bodyCol = model.Find("Body").GetComponent<Collider2D>();

        }
        #endregion

        public override int AbilityCount()
        {
            // Matches Ability0 through Ability7.
            return 8;
        }

        /// <summary>
        /// 死前的动作
        /// </summary>
        protected override void OnOrganDeath(Unit2 unit)
        {
            // Stop runs before the delayed shake is started, so its StopAllCoroutines does not
            // cancel that shake.
            Stop();
            _swordmanCtrl.DropItem(transform.position);

            // The death effect is placed 1.36 units above the body, followed by one long weak
            // shake now and a shorter one 4 s later.
            AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true).transform.position =
                 transform.position + new Vector3(0, 1.36f);

            CameraController.Instance.Shake(0.1f, 0f, 80f, 4f, CameraController.ShakeType.Displace);

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f,
                () => CameraController.Instance.Shake(0.5f, 0f, 20f, 1f, CameraController.ShakeType.Displace)));

        }

        /// <summary>
        /// 停止所有动画播放
        /// 通常在沙雕ai改变的时候用到
        /// </summary>
        public void Stop()
        {
            // DOTween.Kill kills only tweens whose id equals this instance ID. StopAllCoroutines
            // ends rain, sweeps, aimed shots and pending delays, so any ability promise still
            // waiting on them never resolves. Idle runs last so the body ends still, in its idle
            // animation.
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            _voice.StopAll();
            topDanmaku.StopAll();
            StopRain();
            ClearGuardBullets();
            Idle();
        }

        //为了无敌放烟雾  小怪打不些boss 
        public void PlayWudi(System.Action callback)
        {
            StartCoroutine(PlayWudiRoutine(callback));
        }

        IEnumerator PlayWudiRoutine(System.Action callback)
        {


            // Waits two frames before playing wudi.
            yield return null;
            yield return null;

            // callback runs whether or not the wudi animation completes.
            SpineModel.PlayAnimation("wudi", false, true).Then(isDone =>
            {
                if(callback != null)
                {
                    callback();
                }
            });
        }




        public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
        {
            var health = _swordmanCtrl.Health.UnitData;

            // when phase three, blood summed by the second blood and the third blood

            if (damage.Total != 0 && _swordmanCtrl.phase == 3)
            {
                // In phase 3, the damage total is added back onto the shared current health
                // (truncated, so 2.7 adds 2). The same amount goes to DecreaseThreeBlood.
                health.Current = health.Current + (int)damage.Total;
                _swordmanCtrl.DecreaseThreeBlood(damage.Total);
            }

            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(health);
            }

            // The UI refresh and the phase check run on every hit, including hits that deal zero
            // damage.
            _swordmanCtrl.CheckPhase();
        }



        /// <summary>
        /// 是否处于无敌状态
        /// </summary>
        public override void Invincible(bool enable)
        {
            // Base invincibility is set first, then the shield visual follows the same flag.
            base.Invincible(enable);

            if (enable)
            {
                _shieldCmp.EnableShield();
            }
            else
            {
                _shieldCmp.DisableShield();
            }
        }

    }
}

/*
 * Drives one organ of a two-part boss: it moves toward the player, plays Spine attack animations,
 * and on their animation events spawns bullets, summoned creeps, a thrown arm, lightning lines and
 * ability casts. Every AbilityN returns a promise that resolves only when its animation reports
 * success, or at once when a gate counter blocks it. The shared m_ShipAndMan boss supplies the
 * player target and the movement rectangle and receives phase changes from OnTakeDamage.
 * TurnAbilities cancels running coroutines and sets _testSpeed, which scales animation time,
 * movement speed and the delays used by later abilities. Two counters, m_LuNu and m_FangSpear,
 * track live summons and block recasting while any survive.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DigitalRuby.LightningBolt;
using Promises;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.Danmaku;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Rebellion
{
    /// <summary>
    /// 宇宙大炸弹 - 螳螂人
    /// </summary>
    [RequireComponent(typeof(HealthCmp))]
	public class ManController : BossOrganController
    {
        /// <summary>
        /// Ability4 spawns bullet 16154 at this point.
        /// </summary>
        public Transform Bullet; //大招死亡射线
        /// <summary>
        /// Ability1 and Ability5 spawn one bullet here, and both of their bullets fly along this
        /// transform's right axis.
        /// </summary>
        public Transform Bullet1;//直线弹
        /// <summary>
        /// Second spawn point for Ability1 and Ability5. The bullet spawned here still flies along
        /// Bullet1.right.
        /// </summary>
        public Transform Bullet2;//直线弹
        /// <summary>
        /// Ability2 spawns creep 10101 at this position.
        /// </summary>
        public Transform Bullet3;//地方路怒召唤点
        /// <summary>
        /// Ability0 and Ability8 parent the recycled arm here and start it from this position.
        /// Ability0 also aims from it.
        /// </summary>
        public Transform Arm; //螳螂臂
        /// <summary>
        /// Ability3 spawns bullet 16010 here. Ability3 and Ability4 both fire along Ball.right.
        /// </summary>
        public Transform Ball; //陨石
        /// <summary>
        /// WaveAttack places its wave effect at this position.
        /// </summary>
        public Transform Mouth;
		[HideInInspector]
        public HealthCmp Health;
        /// <summary>
        /// Base speed in units per second. Move multiplies it by speedOff and _testSpeed.
        /// </summary>
        public float MovementSpeed = 3; //移速
        /// <summary>
        /// Horizontal gap kept from the edges of the player's body bounds when MoveSpaceInWorld
        /// picks a standing point.
        /// </summary>
        public float AttackRange = 8;   //攻击距离
        
        /// <summary>
        /// Cached in Start. Move and Idle write its velocity directly.
        /// </summary>
        private Rigidbody2D m_Rigidbody2D;

		private bool m_Wudi;
        /// <summary>
        /// Set only through the Boss setter with an `as` cast, so assigning a boss that is not a
        /// ShipAndMan leaves this null.
        /// </summary>
        private ShipAndMan m_ShipAndMan;

        /// <summary>
        /// Incremented for each creep that Ability2 spawns and decremented from that creep's Died
        /// event. Ability2 does nothing while this is above zero.
        /// </summary>
        private int m_LuNu;     //路怒数量
        /// <summary>
        /// Counts the live creeps from Ability6. When the last one dies, the mirror_force modifiers
        /// and the body effect are removed.
        /// </summary>
        private int m_FangSpear;
        /// <summary>
        /// The four component fields below are cached in Awake from this GameObject.
        /// </summary>
        private AbilityCmp              _abilityCmp;
        private InputCmp                _inputCmp;
        private UnitModifierCmp         _modifierCmp;
        private DanmakuCmp              _danmakuCmp;   

        /// 状态机速度
        private float                   _testSpeed;
        /// <summary>
        /// Pending arrival delay of MoveToPosition. Idle and any new MoveToPosition stop it.
        /// </summary>
        private Coroutine               _moveToPositionCoroutine;

		/// <summary>
		/// Exposes the paired boss. Reads return the cached ShipAndMan.
		/// </summary>
		public override BossController Boss
        {
            get
            {
                return m_ShipAndMan;
            }
            set
            {
                m_ShipAndMan = value as ShipAndMan;
            }
        }

        /// <summary>
        /// Stats come straight from the HealthCmp's UnitData.
        /// </summary>
        public override Health2 Stats
        {
            get { return this.Health.UnitData; }
        }

		/// <summary>
		/// Ability0 through Ability8 make up nine ability methods.
		/// </summary>
		public override int AbilityCount()
        {
            return 9;
        }

        /// <summary>
        /// Awake caches the components and subscribes OnOrganDeath to this object's DeathComponent.
        /// A DeathComponent must be present, or the subscription throws.
        /// </summary>
        protected override void Awake()
        {
			base.Awake();
            Health = GetComponent<HealthCmp>();
            GetComponent<DeathComponent>().Died += OnOrganDeath;
            _abilityCmp = GetComponent<AbilityCmp>();
            _inputCmp = GetComponent<InputCmp>();
            _danmakuCmp = GetComponent<DanmakuCmp>();
            _modifierCmp = GetComponent<UnitModifierCmp>();
        }

        /// <summary>
        /// Start plays the looping idle animation, points the hurt component at Health, and then
        /// turns the GameObject off.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            m_Rigidbody2D = GetComponent<Rigidbody2D>();
            this.SpineModel.PlayAnimation("idle", true, true);
            HurtCmp.HealthComponent = Health;
            // After this call the object runs no Update and no coroutines until something sets it
            // active again.
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        private void Update()
        {
            
        }

        #region Ability

        /// <summary>
        /// Thrown arm: the boss first walks into range, then aims. On the attack event it sends the
        /// arm 20 units out. Each point the arm reports through OnRay becomes a burst of bullets.
        /// </summary>
        public IPromise2 Ability0()
        {
			var promise = new Promise ();
			MoveSpaceInWorld().ContinueWithAction (() => {
				Vector3 dir;
				// Without a player the arm is thrown straight ahead along the current facing.
				if(m_ShipAndMan.PlayerUnit)
				{
						dir = m_ShipAndMan.PlayerUnit.transform.position - Arm.position;
						dir.Normalize();
						SpineModel.Flip(dir);
				}
				else
				{
					dir = SpineModel.GetFlip() ? Vector2.left : Vector2.right;
				}
				SpineModel.PlayAnimationWithEvent("attack", () => {
                    ArmController arm = AssetBundleManager.GetRecycledGameObject("boss/Arm", true).GetComponent<ArmController>();
                    arm.Owner = this;
                    arm.transform.parent = Arm;
                    arm.transform.position = Arm.position;
                    // dir has unit length in both branches, so the end point is always 20 units
                    // from Arm.
                    Vector3 end = Arm.position + dir * 20;
                    Action<Vector2> OnRay = (r) =>
                    {
                        CellGrid mapData = MapSystem.Instance2.Layout;
                        CameraController.Instance.Shake(0.1f, 0.01f, 1.0f, 0.2f, CameraController.ShakeType.Displace);
                        BulletData bullet = ConfigManager.Instance.GetBulletData(16015);
                        // i takes the values 0, 60, …, 300, which gives six directions 60° apart.
                        // Each bullet starts 0.1 units out from the reported point.
                        for (int i = 0; i < 360; i += 60)
                        {
                            var angle = i * Mathf.Deg2Rad;
                            var rayDir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                            var startPos = r + rayDir * 0.1f;
                            // A direction is skipped when its start cell is neither Space nor
                            // Occupy, so blocked cells get no bullet.
                            if (mapData.GetState(startPos) == CellGrid.CellState.Space ||
                            mapData.GetState(startPos) == CellGrid.CellState.Occupy)
                            {
                                var e = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bullet.Prefab, bullet.Id, UnitCmp.Team, startPos);
                                BulletCmp bulletCmp = e.GetComponent<BulletCmp>();
                                e.Owner = UnitCmp.Controller.Data;
                                bulletCmp.Damage = 3;
                                bulletCmp.StartMoveBullet(rayDir);
                                bulletCmp.AdjustShadowPosition(0.75f);
                            }
                        }
                    };
                    // The flight time shrinks with the phase. At _testSpeed 1.5 it is 2 / 1.5 ≈
                    // 1.33 s.
                    arm.Run(end, 2f / _testSpeed, OnRay);
				}, true, 1, true).ContinueWithAction((isok)=>{
					// A false animation result leaves the promise pending.
					if(isok == true)
					{
						promise.Resolve();
					}
				});
			});
			return promise;
        }

        /// <summary>
        /// 突击
        /// </summary>
        public IPromise2 Ability1()
        {
            // Twin shot: on the attack2 event it spawns bullet 15036 at Bullet1 and at Bullet2,
            // each with damage 3. The second bullet is reparented under BulletManager with its
            // position and scale reset.
            Promise p = new Promise();
            if (m_ShipAndMan.PlayerUnit)
            {
                this.SpineModel.Flip(m_ShipAndMan.PlayerUnit.transform.position - transform.position);
            }
            SpineModel.PlayAnimationWithEvent("attack2", () =>
            {
                BulletData bullet = new BulletData();
                bullet.Duration = 0.1f;
                bullet.Frequency = 3;
                bullet.Offset = 0.1f;
                bullet.Range = 50;
                BulletData bulletdata = ConfigManager.Instance.GetBulletData(15036);
                UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Bullet1.position);
                BulletCmp bulletCmp = unitController.GetComponent<BulletCmp>();
                unitController.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                bulletCmp.StartMoveBullet(Bullet1.right);
                bulletCmp.AdjustShadowPosition(0.75f);
                UnitController unitController1 = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Bullet2.position);
                bulletCmp = unitController1.GetComponent<BulletCmp>();
                unitController1.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                bulletCmp.transform.parent = BulletManager.Instance.transform;
                bulletCmp.transform.position = Bullet2.position;
                bulletCmp.transform.localScale = Vector3.one;
                bulletCmp.StartMoveBullet(Bullet1.right);
                bulletCmp.AdjustShadowPosition(0.75f);
            }, true, 1, true).ContinueWithAction(r =>
            {
                // A false animation result returns without resolving the promise.
                if (!r)
                {
                    return;
                }
                p.Resolve();
            });
            return p;
        }

        /// <summary>
        /// 范围路怒
        /// </summary>
        public IPromise2 Ability2()
        {
            // Summons one creep per cast and allows only one summoned creep alive at a time.
            Promise promise = new Promise();
            // While a summoned creep lives, the promise resolves immediately with no animation, so
            // a caller's sequence moves on.
            if (m_LuNu > 0)
            {
                promise.Resolve();
                return promise;
            }
            if (m_ShipAndMan.PlayerUnit)
            {
                this.SpineModel.Flip(m_ShipAndMan.PlayerUnit.transform.position - transform.position);
            }
            SpineModel.PlayAnimationWithEvent("attack4", () =>
            {
                var map = MapSystem.Instance2.Maps.CurrentRoomIndex;
                // The creep goes into the current room at Bullet3.
                var dieCmp = UnitSpawnMgr.Instance.SpawnCreep(10101, this.Bullet3.position, map, UnitKind.Creep, false).GetComponent<DeathComponent>();
                m_LuNu++;
                // The death handler undoes the increment, so the next Ability2 can summon again.
                dieCmp.Died += (r) =>
                {
                    m_LuNu--;
                };
            }, true, 1, true).ContinueWithAction(r => {
                if (!r)
                {
                    return;
                }
                promise.Resolve();
            });

            return promise;

        }

        /// <summary>
        /// 方向螳螂
        /// </summary>
        public IPromise2 Ability3()
        {
            // Pull plus projectile. After a 1.5 / _testSpeed windup, a coroutine pulls nearby
            // creeps toward a point in front of the boss for 2.6 / _testSpeed seconds. In
            // parallel, the attack3 event fires a large bullet. The promise follows only the
            // animation, so the pull can outlast it.
            Promise promise = new Promise();
            if (m_ShipAndMan.PlayerUnit)
            {
                this.SpineModel.Flip(m_ShipAndMan.PlayerUnit.transform.position - transform.position);
            }
            // The pull speed is in units per second, because it is multiplied by deltaTime below.
            float meg = 7;
            List<Unit2> alist = new List<Unit2>();
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.5f / _testSpeed, () =>
            {//施法前摇
                float t = Time.time;
                StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, 2.6f / _testSpeed, () =>
                {
                    // The gather point is 1.6 units forward on the facing side and 1.6 units up.
                    Vector3 pos = transform.position + new Vector3(SpineModel.GetFlip() ? -1.6f : 1.6f, 1.6f, 1);

                    // The list of creeps within radius 30 is refreshed at most every 0.2 s. Frames
                    // in between reuse the last list.
                    if (Time.time - t > 0.2f)
                    {
                        t = Time.time;
                        alist.Clear();
                        UnitSpawnMgr.Instance.FindUnitsOfArea(alist, pos, 30, UnitKind.Creep, TargetFilter.AllEnemies);
                    }

                    for (int i = 0; i < alist.Count; i++)
                    {
                        var item = alist[i];
                        // Only units whose IsActive is false are moved. Each one steps 7 ×
                        // deltaTime toward the point.
                        if (item != null && !item.IsActive)
                        {
                            var dir = pos - item.GetController().transform.position;
                            item.GetController().transform.position += dir.normalized * meg * Time.deltaTime;
                        }

                    }
                    // Returning false keeps the loop running until the timeout, with no completion
                    // action.
                    return false;
                }, null));
            }));
            SpineModel.PlayAnimationWithEvent("attack3", () =>
            {
                BulletData bulletdata = ConfigManager.Instance.GetBulletData(16010);
                UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Ball.position);
                BulletCmp bulletCmp = unitController.GetComponent<BulletCmp>();
                unitController.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                // The bullet is drawn at 1.6× scale with a higher shadow offset of 3.
                bulletCmp.transform.localScale = new Vector3(1.6f, 1.6f, 1);
                bulletCmp.StartMoveBullet(Ball.right);
                bulletCmp.AdjustShadowPosition(3);

            }, true, 1, true).ContinueWithAction(r =>
            {
                if (!r)
                {
                    return;
                }
                promise.Resolve();

            });
            return promise;
        }

        /// <summary>
        /// Single shot: on the attack5 event it spawns bullet 16154 at Bullet, aimed along
        /// Ball.right.
        /// </summary>
        public IPromise2 Ability4()
        {
            Promise promise = new Promise();
            if (m_ShipAndMan.PlayerUnit)
            {
                this.SpineModel.Flip(m_ShipAndMan.PlayerUnit.transform.position - transform.position);
            }
            SpineModel.PlayAnimationWithEvent("attack5", () =>
            {
                BulletData bulletdata = ConfigManager.Instance.GetBulletData(16154);
                UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Bullet.position);
                BulletCmp bulletCmp = unitController.GetComponent<BulletCmp>();
                unitController.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                bulletCmp.StartMoveBullet(Ball.right);
                bulletCmp.AdjustShadowPosition(3);
            }, true, 1, true).ContinueWithAction(r =>
            {
                if (!r)
                {
                    return;
                }
                promise.Resolve();

            });
            return promise;
        }

        /// <summary>
        /// Same bullet setup as Ability1, but driven by the attack6 animation.
        /// </summary>
        public IPromise2 Ability5()
        {
            Promise promise = new Promise();
            if (m_ShipAndMan.PlayerUnit)
            {
                this.SpineModel.Flip(m_ShipAndMan.PlayerUnit.transform.position - transform.position);
            }
            SpineModel.PlayAnimationWithEvent("attack6", () =>
            {
                BulletData bullet = new BulletData();
                bullet.Duration = 0.1f;
                bullet.Frequency = 3;
                bullet.Offset = 0.1f;
                bullet.Range = 50;
                BulletData bulletdata = ConfigManager.Instance.GetBulletData(15036);
                UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Bullet1.position);
                BulletCmp bulletCmp = unitController.GetComponent<BulletCmp>();
                unitController.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                bulletCmp.StartMoveBullet(Bullet1.right);
                bulletCmp.AdjustShadowPosition(0.75f);
                UnitController unitController1 = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletdata.Prefab, bulletdata.Id, UnitCmp.Team, Bullet2.position);
                bulletCmp = unitController1.GetComponent<BulletCmp>();
                unitController1.Owner = UnitCmp.Controller.Data;
                bulletCmp.Damage = 3;
                bulletCmp.transform.parent = BulletManager.Instance.transform;
                bulletCmp.transform.position = Bullet2.position;
                bulletCmp.transform.localScale = Vector3.one;
                bulletCmp.StartMoveBullet(Bullet1.right);
                bulletCmp.AdjustShadowPosition(0.75f);
            }, true, 1, true).ContinueWithAction(r =>
            {
                if (!r)
                {
                    return;
                }
                promise.Resolve();

            });
            return promise;
        }

        /// <summary>
        /// 镜面力场开始
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability6()
        {
            // Mirror field: on the attack9 event it spawns four creeps 10100 in front of the boss.
            // Each is arced to a random point in one quadrant of the ShipAndMan movement
            // rectangle. Lightning lines then grow from each creep to the boss, mirror_force is
            // cast, and the promise resolves inside that completion callback.
            Promise promise = new Promise();
            // While creeps from an earlier cast live, it resolves at once without casting.
            if (m_FangSpear > 0)
            {
                promise.Resolve();
                return promise;
            }
            SpineModel.PlayAnimationWithEvent("attack9", () =>
            {
                // Each point stays 1.36 units from the rectangle edges and from its center lines.
                // For example, with x from 0 to 10, the first point's x falls in [1.36, 3.64].
                float offset = 1.36f;
                var r = m_ShipAndMan.MoveSpaceInWorld();
                // Index 0 is in the low-x, low-y quadrant, 1 in high-x, low-y, 2 in high-x,
                // high-y, and 3 in low-x, high-y.
                var pos = new Vector2[4]
                {
                new Vector2(Random.Range(r.xMin + offset, r.center.x - offset), Random.Range(r.yMin + offset, r.center.y - offset)),
                new Vector2(Random.Range(r.center.x + offset, r.xMax - offset), Random.Range(r.yMin + offset, r.center.y - offset)),
                new Vector2(Random.Range(r.center.x + offset, r.xMax - offset), Random.Range(r.center.y + offset, r.yMax - offset)),
                new Vector2(Random.Range(r.xMin + offset, r.center.x - offset), Random.Range(r.center.y + offset, r.yMax - offset)),
                };
                var map = MapSystem.Instance2.Maps.CurrentRoomIndex;
                var ldcAry = new List<LightningBoltScript>();
                var eList = new List<UnitController>();
                    // All creeps start 1.5 units forward with a z of -8.5, then fly to their own
                    // point.
                    Vector3 offsets = new Vector3(SpineModel.GetFlip() ? -1.5f : 1.5f,0,-8.5f);
                    var p = transform.position + offsets;
                // The repeat callback's index i selects pos[i] as the destination. The completion
                // callback runs after the repeats and builds the lightning.
                StartCoroutine(CoroutineExtensions.YieldRepeatWithDelay(this, 4, (i) =>
                {
                    var e = UnitSpawnMgr.Instance.SpawnCreep(10100, p, map, UnitKind.Creep, false);
                    e.transform.position = p;
                    eList.Add(e);
                    e.GetComponent<DeathComponent>().Died += (r1) =>
                    {
                        // When the count reaches zero, the three mirror_force modifiers cast by
                        // this unit are stripped and the body effect is cleared.
                        m_FangSpear--;
                        if (m_FangSpear == 0)
                        {
                            var mir = _abilityCmp.GetAbilityByName("mirror_force") ;
                            _modifierCmp.RemoveModifierByNameAndAbilityAndCaster("modifier_think", mir,UnitCmp.Controller.Data);
                            _modifierCmp.RemoveModifierByNameAndAbilityAndCaster("modifier_shock_wave", mir, UnitCmp.Controller.Data);
                            _modifierCmp.RemoveModifierByNameAndAbilityAndCaster("modifier_mirror_force", mir, UnitCmp.Controller.Data);
                            SpineModel.RemoveBodyEffect();
                        }
                        // eList and ldcAry are built in the same order and shrink together, so one
                        // index finds both the creep and its line. The guard covers creeps that
                        // die before the lines exist.
                        var idex = eList.IndexOf(r1.GetController());
                        eList.RemoveAt(idex);
                        if (idex < ldcAry.Count)
                        {
                            TrashMan.despawn(ldcAry[idex].gameObject);
                            ldcAry.RemoveAt(idex);
                        }
                    };
                    ArcMoveTo(e.transform, pos[i], 10f);
                    // The counter rises only after the Died handler is attached, so every
                    // increment has a matching decrement path.
                    m_FangSpear++;
                }, 0.1f, () =>
               {
                   // One line per creep still listed, anchored first at pos[i] and at the boss.
                   for (int i = 0; i < eList.Count; i++)
                   {
                       var go = AssetBundleManager.GetRecycledGameObject("boss/Bossline", true);
                       var gama = go.GetComponent<LightningBoltScript>();
                       gama.KeyPoints = new List<Vector3>();
                       gama.KeyPoints.Add(pos[i]);
                       gama.KeyPoints.Add(this.transform.position);
                       ldcAry.Add(gama);
                   }
                   float t = Time.time;
                   StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, () =>
                   {
                       // pers runs from 0 to 1 over 0.8 s. Lerp clamps it, so at 0.4 s a line
                       // reaches halfway and after 0.8 s it ends at the boss center.
                       var pers = (Time.time - t) / 0.8f;//控制雷时长
                       for (int i = 0; i < eList.Count; i++)
                       {
                           var ldc = ldcAry[i];
                           var mod = eList[i].GetComponent<ModelCmp>();
                           ldc.KeyPoints[0] = mod.Center;
                           ldc.KeyPoints[1] = Vector3.Lerp(ldc.KeyPoints[0], this.SpineModel.Center, pers);
                       }
                       // The predicate never returns true, so the line updates run until
                       // StopAllCoroutines in TurnAbilities or OnOrganDeath.
                       return false;
                   }, null));
                   var mie = _abilityCmp.GetAbilityByName("mirror_force");
                   _inputCmp.CastAbilityNoTarget(mie);
                   promise.Resolve();
               }));
            }, true, 1, true);
            return promise;
        }

        /// <summary>
        /// 跳跃
        /// </summary>
        /// <returns></returns>
        public IPromise2 Ability7()
        {
            // Danmaku jump: the named events of attack7 start pattern 0 on "cast" and pattern 1 on
            // "cast2". Any other event name is ignored.
            Promise promise = new Promise();
            SpineModel.PlayAnimationWithEventName("attack7", (r) =>
            {
                if(r == "cast")
                {
                    _danmakuCmp.Play(0);
                }
                else if( r == "cast2")
                {
                    _danmakuCmp.Play(1);
                }
            }, true, 1, true).ContinueWithAction((r)=>
            {
                if (!r) return;
                promise.Resolve();
            });
            return promise;
        }
        /// <summary>
        /// 幻影刀轮
        /// </summary>
        public IPromise2 Ability8()
        {
			// Variant of Ability0. It aims from the body position instead of Arm, uses attack8,
			// gives the arm 3.5 / _testSpeed seconds, and turns each ray point into four six-way
			// bursts.
			Promise promise = new Promise ();
			MoveSpaceInWorld().ContinueWithAction (() => {
				Vector3 dir;
				if(m_ShipAndMan.PlayerUnit)
				{
                        dir = m_ShipAndMan.PlayerUnit.transform.position - transform.position;
                        dir.Normalize() ;
                        SpineModel.Flip(dir);
				}
				else
				{
					dir = SpineModel.GetFlip() ? Vector2.left : Vector2.right;
				}
				SpineModel.PlayAnimationWithEvent("attack8", () => {
                    ArmController arm = AssetBundleManager.GetRecycledGameObject("boss/Arm", true).GetComponent<ArmController>();
                    arm.Owner = this;
                    arm.transform.parent = Arm;
                    arm.transform.position = Arm.position;
                    Vector3 end = Arm.position + dir * 20;
                    Action<Vector2> OnRay = (r) =>
                    {
                        CellGrid mapData = MapSystem.Instance2.Layout;
                        CameraController.Instance.Shake(0.1f, 0.01f, 1.0f, 0.2f, CameraController.ShakeType.Displace);
                        BulletData bullet = ConfigManager.Instance.GetBulletData(16015);
                        // Four bursts per point, 1 / _testSpeed seconds apart. At phase speed 1.3
                        // that is about 0.77 s between bursts.
                        StartCoroutine(CoroutineExtensions.YieldRepeatWithDelay(this, 4, (n) =>
                        {
                            for (int i = 0; i < 360; i += 60)
                            {
                                var angle = i * Mathf.Deg2Rad;
                                var rayDir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                                var startPos = r + rayDir * 0.1f;
                                if (mapData.GetState(startPos) == CellGrid.CellState.Space ||
                                mapData.GetState(startPos) == CellGrid.CellState.Occupy)
                                {
                                    var e = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bullet.Prefab, bullet.Id, UnitCmp.Team, startPos);
                                    BulletCmp bulletCmp = e.GetComponent<BulletCmp>();
                                    e.Owner = UnitCmp.Controller.Data;
                                    bulletCmp.Damage = 3;
                                    bulletCmp.StartMoveBullet(rayDir);
                                    bulletCmp.AdjustShadowPosition(0.75f);
                                }
                            }
                        }, 1f / _testSpeed, null));
                    };
                    arm.Run(end, 3.5f / _testSpeed, OnRay);
                }, true, 1, true).ContinueWithAction((isok) =>
                {
                    if (!isok)
                    {
                        return;
                    }
                    promise.Resolve();
                });
			});
            return promise;
        }

        /// <summary>
        /// Arcs a transform to a destination. x and y move at a constant planar speed, while z acts
        /// as height under gravity of +9.8 along z.
        /// </summary>
        private IPromise2 ArcMoveTo(Transform mover, Vector3 destination,float speed)
        {
            Promise promise = new Promise();
            var gravity = new Vector3(0, 0, 9.8f);
            var offset = destination - mover.position;
            var planar = new Vector2(offset.x, offset.y);
            // The duration comes from planar distance only. A distance of 5 at speed 10 gives 0.5
            // s.
            float duration = planar.magnitude / speed;
            // The start velocity solves offset = v·T + ½·g·T². With T = 0.5, the start z velocity
            // is 2·dz − 2.45.
            Vector3 velocity = offset / duration - 0.5f * gravity * duration;
            StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, duration, () =>
            {
                // Step-by-step integration drifts from the exact arc, which is why the completion
                // snaps to the destination.
                mover.position += velocity * Time.deltaTime;
                velocity += gravity * Time.deltaTime;
                return false;
            }, () =>
            {
                mover.position = destination;
                promise.Resolve();
            }));
            return promise;
        }

        #endregion

        /// <summary>
        /// Death sequence: stops this transform's tweens and all coroutines, places the death
        /// effect 1.36 units above the body, and shakes the camera.
        /// </summary>
        protected override void OnOrganDeath(Unit2 unit)
        {
            transform.DOKill();
            StopAllCoroutines();
            AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true).transform.position = transform.position + new Vector3(0, 1.36f);
            CameraController.Instance.Shake(0.1f, 0f, 80f, 4f, CameraController.ShakeType.Displace);
            // Started after StopAllCoroutines, so this second, weaker shake 4 s later survives.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
            {
                CameraController.Instance.Shake(0.5f, 0f, 20f, 1f, CameraController.ShakeType.Displace);
            }));
        }

        #region 移动
        /// <summary>
        /// 强制移动
        /// </summary>
        public void Move(Vector2 direction,float speedOff = 1f,bool playEvent = false)
        {
            SpineModel.Flip(direction);
            if (playEvent)
            {
                SpineModel.PlayAnimation("move", true, true);
            }
            m_Rigidbody2D.velocity = direction.normalized * MovementSpeed* speedOff *_testSpeed;
        }

        /// <summary>
        /// Stops any pending MoveToPosition arrival, optionally returns to the idle loop, and
        /// zeroes the velocity.
        /// </summary>
        public void Idle(bool playEvent = true)
        {
            if(_moveToPositionCoroutine != null)
            {
                StopCoroutine(_moveToPositionCoroutine);
            }
            if (playEvent)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }
            m_Rigidbody2D.velocity = Vector2.zero;
        }

        /// <summary>
        /// Moves toward p with no steering and declares arrival after distance ÷ speed. For
        /// example, 9 units at 3 × 1 × 1.5 takes 2 s. On arrival it calls Idle and resolves.
        /// </summary>
        public IPromise2 MoveToPosition(Vector2 p, float speedOff = 1f, bool playEvent = true)
        {
            Promise promise = new Promise();
            // A new call replaces the previous arrival coroutine, so the earlier promise is left
            // unresolved.
            if (_moveToPositionCoroutine != null)
            {
                StopCoroutine(_moveToPositionCoroutine);
            }
            Vector2 dir = p - (Vector2)transform.position;
            // The arrival time uses MovementSpeed, speedOff and _testSpeed, matching the velocity
            // that Move sets.
            float time = dir.magnitude /MovementSpeed / speedOff / _testSpeed;
            Move(dir, speedOff, playEvent);
            _moveToPositionCoroutine = StartCoroutine(CoroutineExtensions.YieldDelay(this, time, () =>
            {
                Idle();
                promise.Resolve();
            }));
            
            
            return promise;
        }

        /// <summary>
        /// Walks to a standing point beside the player and resolves when close enough, or when
        /// there is no player. The two candidate points sit AttackRange outside the player's body
        /// bounds on each side.
        /// </summary>
        private IPromise2 MoveSpaceInWorld()
        {
            Promise promise = new Promise();
            var playMove = true;
            var rect = m_ShipAndMan.MoveSpaceInWorld();
            ConditionDelegate func = () =>
            {
            var tmpBoss = this.Boss.PlayerUnit;
            if (!tmpBoss) return true;
            var bossModel = Geometry.GeometryUtil.ToRect(tmpBoss.GetComponent<ModelCmp>().BodyBounds);
            var rightPos = bossModel.center;
            // rightPos lies left of the player. With center x 10, width 2 and AttackRange 8,
            // rightPos.x is 1 and leftPos.x is 19.
            rightPos.x -= bossModel.width / 2 + this.AttackRange;
            var leftPos = bossModel.center;
            leftPos.x += bossModel.width / 2 + this.AttackRange;
            var rightDis = rightPos - (Vector2)transform.position;
            var leftDis = leftPos - (Vector2)transform.position;
            var rightDisMag = rightDis.sqrMagnitude;
            var leftDisMag = leftDis.sqrMagnitude;
            var vs = MapSystem.Instance2.Layout;
            
            // The nearer candidate is preferred when the ShipAndMan rectangle contains it, with a
            // loose arrival box of 4 by 6.
            if (rightDisMag < leftDisMag && rect.Contains(rightPos))
            {
                if (Mathf.Abs(rightDis.x) < 4 && Mathf.Abs(rightDis.y) < 6)
                {
                    Idle();
                    return true;
                }
                Move(rightDis, 1.2f, playMove);
                return false;
            }
            else if (rightDisMag >= leftDisMag && rect.Contains(leftPos))
            {
                if (Mathf.Abs(leftDis.x) < 4 && Mathf.Abs(leftDis.y) < 6)
                {
                    Idle();
                    return true;
                }
                Move(leftDis, 1.2f, playMove);
                return false;
            }
            else if (rightDisMag < leftDisMag)
            {
                if (Mathf.Abs(rightDis.x) < 2 && Mathf.Abs(rightDis.y) < 2)
                {
                    Idle();
                    return true;
                }
                Move(rightDis, 1.2f, playMove);
                return false;
            }
            if (Mathf.Abs(leftDis.x) < 2 && Mathf.Abs(leftDis.y) < 2)
            {
                Idle();
                return true;
            }

            Move(leftDis, 1.2f, playMove);
            return false;
            };
            // The first call runs with playMove true, so the move animation starts once. Later
            // frames reuse the same closure with playMove false.
            func.Invoke();
            playMove = false;
            // func is re-checked each frame until it returns true, and then the promise resolves.
            this.StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, func, () => {
                promise.Resolve();
            }));
            return promise;
            
        }

        #endregion

        /// <summary>
        /// 无视动画
        /// </summary>
        public IPromise2 WaveAttack()
        {
            // On the wudi event it plays throttled sound 56003, shows the wave effect at Mouth,
            // and casts spiderman_sound_wave at the boss's own position.
            Promise promise = new Promise();
            SpineModel.PlayAnimationWithEvent("wudi", () =>
            {
                Singleton<SoundManager>.Instance.PlayThrottled(56003, transform.position, false);
                    var efg = AssetBundleManager.GetRecycledGameObject("ability/SpiderManWaveEffect", true);
                    efg.transform.position = Mouth.position;
                    efg.GetComponent<BaseEffect>().Play(false, -1f);
                    var ab = _abilityCmp.GetAbilityByName("spiderman_sound_wave");

                    _inputCmp.CastAbilityOnPosition(ab, this.transform.position);
            },true,1,true).ContinueWithAction((r)=> {
                if (!r)
                {
                    return;
                }
                promise.Resolve();
            });
            return promise;
        }


        #region State
        /// <summary>
        /// 状态
        /// </summary>
        public override void OnTakeDamage(Unit2 attacker, DamageInfo damage)
        {
            // At zero or less health, the whole ShipAndMan dies through its DeathComponent.
            // Otherwise, a true Testphase makes ShipAndMan switch abilities for its Phase. The
            // boss health UI refreshes in both cases.
            if (Health.UnitData.Current <= 0)
            {
                m_ShipAndMan.GetComponent<DeathComponent>().Die(null, null, true);
            }
            else
            {
                if (m_ShipAndMan.Testphase())
                {
                    m_ShipAndMan.TurnAbilities(m_ShipAndMan.Phase, true);
                }
            }
            BossMessageUI.Instance.SetBossMessage(Health.UnitData, false, 0);
        }

        /// <summary>
        /// Phase switch. It cancels tweens tagged with this instance ID and every running
        /// coroutine, so pending ability and move promises stop. It then idles, applies the phase
        /// speed, and stays invincible for 4 s before resolving.
        /// </summary>
        public IPromise2 TurnAbilities(int id, bool playWudi = true)
        {

            Promise promise = new Promise();
            DOTween.Kill(this.GetInstanceID());
            StopAllCoroutines();
            Idle(true);
            // Phases 0–3 map to speeds 1, 1.3, 1.5 and 1.7. Any other id keeps the previous speed.
            switch (id)
            {
                case 0:
                    _testSpeed = 1f;
                    break;
                case 1:
                    _testSpeed = 1.3f;
                    break;
                case 2:
                    _testSpeed = 1.5f;
                    break;
                case 3:
                    _testSpeed = 1.7f;
                    break;
            }
            // The animation time scale follows the same factor that scales movement and ability
            // delays.
            SpineModel.SetTimeScale(_testSpeed);
            Invincible(true);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4, () =>
            {
                Invincible(false);
                promise.Resolve();
            }));
            if (playWudi)
            {
                // WaveAttack starts after StopAllCoroutines, so it runs. Its promise is not
                // awaited, so the returned promise depends only on the 4 s delay.
                WaveAttack();
            }

            return promise;
        }
		#endregion
    }

}

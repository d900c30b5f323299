/*
 * Runs the scientist boss's body. It sets up contact damage, a shared health pool and an equipped
 * weapon, then runs one repeating ability. Wakeup must run before Ability0, because Ability0 reads
 * mirrorList and only CreateMirror assigns it. Each Ability0 walks to a random nearby point. It
 * then either summons a ring of orbiting mirror bullets or, if mirrors already exist, throws them.
 * ThrowFlyKnife picks a knife kind for each mirror from the boss phase, and ThrowKnifeByKind runs
 * the matching handler. Spawned fog creeps are tracked in fogList and killed on organ death.
 * OnTakeDamage clamps health at 70% and 40% to step the boss through phases 0, 1 and 2.
 */
using System.Collections;
using System.Collections.Generic;
using Promises;
using UnityEngine;
using DG.Tweening;
using Rebellion.Danmaku;
using Rebellion.Item;
using Utils;


namespace Rebellion
{
    /// <summary>
    /// Unity adds these three components along with this script, so Awake's GetComponent calls for
    /// them find one; ShieldCmp and DanmakuCmp are fetched the same way but are not required here.
    /// </summary>
    [RequireComponent(typeof(WeaponCmp))]
    [RequireComponent(typeof(InputCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    public class ScientistBodyController : BossOrganController
    {
        Rigidbody2D rb;
        WeaponCmp weaponCmp;
        AbilityCmp abilityCmp;
        InputCmp inputCmp;
        ScientistBossController bossController;
        DanmakuCmp danmakuCmp;
        ShieldCmp shieldCmp;
        GhostKnife ghostKnife;
        public float MovementSpeed = 4;
        public float AttackRange = 2.8f;
        /// <summary>
        /// Orbit radius handed to GhostKnife in CreateMirror, both when the holder is first built
        /// and on every later summon.
        /// </summary>
        private float purpleKnifeRadius = 2f;
        Transform bullet;
        /// <summary>
        /// Number of live tracking knives: TrackKnife adds one and each knife's Died handler
        /// subtracts one. In phase 2, a count below 3 forces a tracking knife into the throw.
        /// </summary>
        private int purpleKnifeCount;
        /// <summary>
        /// Overwritten by every CreateMirror call: 3 in phase 0, 4 in any other phase.
        /// </summary>
        private int mirrorNum = 3;
        /// <summary>
        /// Holds the six knife kind ids. It is shuffled in place before each throw, so its leading
        /// entries act as distinct random picks.
        /// </summary>
        private int[] knifeKinds = { 0, 1, 2, 3, 4, 5 };
        /// <summary>
        /// Delay before Ability0 resolves. ThrowFlyKnife sets it per phase (5, 4 or 3 seconds).
        /// </summary>
        private float knifeAttackWaitTime = 5;
        /// <summary>
        /// Fog creeps spawned by the knife handlers. AddFogListener adds each one, its Died handler
        /// removes it, and RemoveAllFog kills whatever is left.
        /// </summary>
        private List<GameObject> fogList = new List<GameObject>();

        #region 石化、眩晕
        /// <summary>
        /// Filled by AddStoneListener and emptied either by each stone's Died handler or by
        /// RemoveStoneFromBomb.
        /// </summary>
        private List<GameObject> timeStopList = new List<GameObject>();
        #endregion

        #region 镜子
        /// <summary>
        /// Null until the first CreateMirror call. After that it holds the current mirror bullets
        /// until ThrowFlyKnife clears it.
        /// </summary>
        private List<GameObject> mirrorList;
        #endregion

        /// <summary>
        /// Passed as the first argument of LaserIndicator.ShowLaserPath for every indicator this
        /// body shows.
        /// </summary>
        private int timeStopY = 15;

        /// <summary>
        /// The setter casts with `as`, so assigning a boss that is not a ScientistBossController
        /// leaves bossController null.
        /// </summary>
        public override BossController Boss
        {
            get => bossController;
            set => bossController = value as ScientistBossController;
        }

        /// <summary>
        /// The body has no stats of its own and reports the boss controller's stats.
        /// </summary>
        public override Health2 Stats => bossController.Stats;

        /// <summary>
        /// Caches sibling components and the Model/Bullet child. Later methods use these fields
        /// without null checks.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var model = transform.Find("Model");

            rb = GetComponent<Rigidbody2D>();
            weaponCmp = GetComponent<WeaponCmp>();
            abilityCmp = GetComponent<AbilityCmp>();
            inputCmp = GetComponent<InputCmp>();
            shieldCmp = GetComponent<ShieldCmp>();

            bullet = model.Find("Bullet");
        }

        /// <summary>
        /// Needs Boss to be assigned before Unity calls Start, since bossController.Health is read
        /// here.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            SpineModel.PlayAnimation("idle", true, true);

            DamageSource = new DamageInfo(4f, 0f, false, DamageKind.Normal, true);

            // Points the hurt component at the boss's health, so damage dealt to this body drains
            // the boss's shared pool.
            HurtCmp.HealthComponent = bossController.Health;

            // Adds a Damage2 component and a SecondaryStats component to this unit's data before
            // the weapon is created from that data.
            var wuDiStatus = new Damage2(4f);
            UnitCmp.Controller.Data.AddComponent(wuDiStatus);
            UnitCmp.Controller.Data.AddComponent(new SecondaryStats(0));

            // The child WeaponController is initialised with weapon data built from the config
            // entry, then the same data is equipped through WeaponCmp.
            var weapon = GetComponentInChildren<WeaponController>();
            var data = ConfigManager.Instance.GetCreepWeaponData(15080);
            var weaponData = weaponCmp.CreateWeapon(data, 1, ItemQuality.white, 0);

            weapon.Init(weaponData, UnitCmp.Controller.Data);
            weapon.GetComponent<FireCmp>().GunpointHeight = 1.71f;

            weaponCmp.EquipWeapon(weaponData, 0);

            danmakuCmp = GetComponent<DanmakuCmp>();

        }

        /// <summary>
        /// Matches the single ability method, Ability0.
        /// </summary>
        public override int AbilityCount()
        {
            return 1;
        }

        /// <summary>
        /// Does nothing and resolves at once when there is no player. Otherwise it faces the
        /// player, walks to a random point, and then either summons mirrors or throws them. The
        /// promise resolves knifeAttackWaitTime seconds after the walk ends.
        /// </summary>
        public IPromise2 Ability0()
        {
            var promise = new Promise();
            var unitController = this.Boss.PlayerUnit;
            if (unitController)
            {
                SpineModel.Flip(unitController.transform.position - transform.position);
                // A point inside a disk of radius 3, e.g. (1.2, -2). MoveToTargetPos compares it
                // with transform.localPosition, so it is a position in the parent's space, not an
                // offset from the body.
                var vec = Random.insideUnitCircle * 3;
                MoveToTargetPos(vec).Done(() =>
                {
                    // Any non-empty mirrorList means mirrors are orbiting, so this call throws
                    // them. After the throw clears the list, the next call summons a new ring.
                    if (mirrorList.Count > 0)
                    {
                        StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.1f, () => ThrowFlyKnife()));
                    }
                    else
                    {
                        CreateMirror();
                    }
                    // Starts right after the throw is scheduled, so it uses the wait time left by
                    // the previous throw. The value ThrowFlyKnife sets later applies to the next
                    // Ability0.
                    StartCoroutine(CoroutineExtensions.YieldDelay(this, knifeAttackWaitTime, () => promise.Resolve()));
                });
            }
            else
            {
                promise.Resolve();
            }
            return promise;
        }

        /// <summary>
        /// moveStep returns true once the move is over: the boss died, the player is gone, or the
        /// target is within 0.1 units. It is run once here so velocity is set immediately. The same
        /// step goes to YieldWaitUntil, whose callback resolves the promise.
        /// </summary>
        private IPromise2 MoveToTargetPos(Vector2 targetPos, bool lookAt = true)
        {
            var promise = new Promise();
            ConditionDelegate moveStep = () =>
            {
                if (Boss.Dead)
                {
                    Idle();
                    return true;
                }

                if (this.Boss.PlayerUnit)
                {
                    var localPos = (Vector2)(transform.localPosition);
                    var move = targetPos - localPos;
                    // Arrival threshold. A body 0.08 units from the target stops here and does not
                    // overshoot or jitter around the point.
                    if (move.magnitude <= 0.1f)
                    {
                        if (lookAt)
                        {
                            Idle();
                        }
                        // Velocity is cleared even when lookAt is false and Idle was skipped, so
                        // arrival always stops the body.
                        rb.velocity = Vector3.zero;
                        return true;
                    }
                    Move(move, 1, lookAt);
                    return false;
                }

                // With no player unit left, the body stops and the move counts as finished.
                Idle();
                return true;
            };
            moveStep.Invoke();

            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, moveStep, () =>
            {
                promise.Resolve();
            }));
            return promise;
        }

        /// <summary>
        /// Speed is MovementSpeed times speedRate along the normalized direction, e.g. 4 × 1 gives
        /// velocity length 4. While Data.IsActive is set, the body only flips to face dir: velocity
        /// is zeroed and no move animation plays.
        /// </summary>
        public void Move(Vector2 dir, float speedRate = 1, bool lookAt = false)
        {
            SpineModel.Flip(dir);
            if (lookAt && !Unit.Controller.Data.IsActive)
            {
                SpineModel.PlayAnimation("move", true, true);
            }
            if (!Unit.Controller.Data.IsActive)
                rb.velocity = dir.normalized * MovementSpeed * speedRate;
            else
                rb.velocity = Vector3.zero;
        }
        /// <summary>
        /// Always zeroes velocity. The idle animation plays only when lookAt is true and
        /// Data.IsActive is not set.
        /// </summary>
        public void Idle(bool lookAt = true)
        {
            if (lookAt && !Unit.Controller.Data.IsActive)
            {
                SpineModel.PlayAnimation("idle", true, true);

            }
            rb.velocity = Vector3.zero;
        }

        /// <summary>
        /// Summons the first mirror ring synchronously and returns an already resolved promise.
        /// This is also what gives mirrorList a value before Ability0 runs.
        /// </summary>
        public IPromise2 Wakeup()
        {
            var promise = new Promise();
            CreateMirror();
            Idle();
            promise.Resolve();
            return promise;
        }

        /// <summary>
        /// Spawns mirrorNum bullets at the model centre with the boss's team and owner and stores
        /// them as mirrorList. It then attaches them to a GhostKnife under GunRotateCenter so they
        /// orbit the body. Any exception is logged and swallowed, so Ability0's promise still
        /// resolves.
        /// </summary>
        private void CreateMirror()
        {
            try
            {
                if (bossController.phase == 0)
                {
                    mirrorNum = 3;
                }
                else
                {
                    mirrorNum = 4;
                }
                //生成子弹
                 
                var state = Boss.Unit.Controller.Data;
                state.GetSceneComponent<ModelCmp>();
                // The value 3 is written into each mirror bullet's BulletCmp.Damage.
                var bulletLife = 3;
                int bulletId = 16119;
                var bulletData = ConfigManager.Instance.GetBulletData(bulletId);
                List<GameObject> bulletList = new List<GameObject>();
                for (var i = 0; i < mirrorNum; i++)
                {
                    var unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletId, state.Team, SpineModel.Center);
                    unitController.Owner = state;
                    BulletCmp unitControllerBulletCmp = unitController.GetComponent<BulletCmp>();
                    unitControllerBulletCmp.Damage = bulletLife;

                    bulletList.Add(unitControllerBulletCmp.gameObject);
                }

                // Replaces the previous list rather than appending, so mirrorList only ever holds
                // the latest ring.
                mirrorList = bulletList;
                Transform rotateTran = transform.Find("Model/GunRotateCenter");
                var flyKnifeRotateTran = rotateTran.Find("FlyKnife1");
                //节点不存在时，初始化子弹旋转
                if (flyKnifeRotateTran == null)
                {
                    var obt = new GameObject("FlyKnife1");
                    flyKnifeRotateTran = obt.transform;
                    flyKnifeRotateTran.SetParent(rotateTran, false);

                    ghostKnife = obt.AddComponent<GhostKnife>();
                    ghostKnife.childNotRotate = true;
                    ghostKnife.SetRadius(purpleKnifeRadius, bulletList);
                    int rotateSpeed = 100;
                    ghostKnife.RotationSpeed = rotateSpeed;
                }
                else
                {
                    ghostKnife = flyKnifeRotateTran.GetComponent<GhostKnife>();
                    // Reusing the holder: each new bullet is added as a child one by one and the
                    // radius is set again.
                    for (int i = 0; i < mirrorNum; i++)
                    {
                        var child = bulletList[i];
                        ghostKnife.AddChild(child);
                    }

                    ghostKnife.SetRadius(purpleKnifeRadius);
                }

            }
            catch (System.Exception e)
            {

                Debug.LogError(e.ToString() + "," + e.StackTrace);
            }
        }

        /// <summary>
        /// Records each mirror's offset from the body first, because unparenting and hiding change
        /// what the mirrors report. A spawn effect is shown at each mirror and despawned after 3
        /// seconds. After 0.2 seconds, kinds are chosen by phase and each mirror is thrown along
        /// its recorded offset.
        /// </summary>
        private void ThrowFlyKnife()
        {
            if (mirrorList.Count > 0)
            {
                int index = mirrorList.Count;
                Vector3[] vecArray = new Vector3[index];
                for (int i = 0; i < index; i++)
                {
                    vecArray[i] = mirrorList[i].transform.position - transform.position;
                }
                for (int i = 0; i < index; i++)
                {
                    var mirrorTran = mirrorList[i].transform;
                    mirrorTran.SetParent(null);
                    var effect = AssetBundles.AssetBundleManager.GetRecycledGameObject("creep/SpawnBoxMonsterEffect", true);
                    effect.transform.position = mirrorTran.position;
                    TrashMan.despawnAfterDelay(effect, 3f);
                    mirrorTran.gameObject.SetActive(false);
                }
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.2f, () =>
                {
                    // Each throw reshuffles knifeKinds. For example, the order {3, 1, 0, 5, 2, 4}
                    // makes 3 the first pick and 1 the second.
                    RandomHelper.Shuffle(knifeKinds);
                    int[] randArray = new int[Mathf.Max(index, 4)];
                    // The phase 0 branch fills exactly three slots and the other branches fill
                    // four, so the array has at least four slots: a phase change between summon
                    // and throw leaves unused slots rather than overrunning it. The phase 1 loop
                    // instead fills however many mirrors there are. Kinds map as 0 normal, 1 tracking, 2 same-height laser, 3 triangle, 4
                    // laser path, 5 same line.
                    if (bossController.phase == 0)
                    {
                        knifeAttackWaitTime = 5f;
                        // Phase 0, first branch: all three knives share one kind. If the first
                        // pick is 1 (tracking), the second pick is used instead, and since kinds
                        // are distinct this branch never throws a tracking knife.
                        if (RandomHelper.WeightedIndex(new float[] { 0.5f, 0.5f }) == 0)
                        {
                            var idx = knifeKinds[0];
                            if (idx == 1)//追踪子弹
                            {
                                idx = knifeKinds[1];
                            }
                            randArray[0] = idx;
                            randArray[1] = idx;
                            randArray[2] = idx;
                        }
                        else
                        {
                            // Phase 0, second branch: two knives share the first pick and the
                            // third uses the second pick. A first pick of 1 is replaced by the
                            // last entry, so the only possible tracking knife is the third.
                            var idx = knifeKinds[0];
                            if (idx == 1)//追踪子弹
                            {
                                idx = knifeKinds[knifeKinds.Length - 1];
                            }
                            randArray[0] = idx;
                            randArray[1] = idx;
                            randArray[2] = knifeKinds[1];
                        }

                    }
                    else if (bossController.phase == 1)
                    {
                        // Phase 1: the first two mirrors use the first pick and every later mirror
                        // uses the second. With 4 mirrors and the order {2, 5, ...}, the kinds are
                        // 2, 2, 5, 5.
                        knifeAttackWaitTime = 4f;
                        for (int i = 0; i < index; i++)
                        {
                            if (i == 0 || i == 1)
                            {
                                randArray[i] = knifeKinds[0];
                            }
                            else
                            {
                                randArray[i] = knifeKinds[1];
                            }
                        }
                    }
                    else
                    {
                        knifeAttackWaitTime = 3f;
                        // Phase 2, first branch: two knives of the first pick, then one each of
                        // the second and third picks. Tracking is topped up below.
                        if (RandomHelper.WeightedIndex(new float[] { 0.5f, 0.5f }) == 0)
                        {
                            randArray[0] = knifeKinds[0];
                            randArray[1] = knifeKinds[0];
                            randArray[2] = knifeKinds[1];
                            randArray[3] = knifeKinds[2];

                            //此处解决刀组合中，追踪刀很少出现的问题，此处增加是为了进一步出现追踪刀
                            if (purpleKnifeCount < 3)
                            {
                                bool isExistTrack = false;
                                for (int i = 0; i < randArray.Length; i++)
                                {
                                    if (randArray[i] == 1)
                                    {
                                        isExistTrack = true;
                                        break;
                                    }
                                }
                                if (!isExistTrack)
                                {
                                    randArray[3] = 1;
                                }
                            }
                        }
                        else
                        {
                            // Phase 2, second branch: four distinct kinds taken from the first
                            // four picks, followed by the same tracking top-up.
                            randArray[0] = knifeKinds[0];
                            randArray[1] = knifeKinds[1];
                            randArray[2] = knifeKinds[2];
                            randArray[3] = knifeKinds[3];


                            //此处解决刀组合中，追踪刀很少出现的问题，此处增加是为了进一步出现追踪刀
                            if (purpleKnifeCount < 3)
                            {
                                bool isExistTrack = false;
                                for (int i = 0; i < randArray.Length; i++)
                                {
                                    if (randArray[i] == 1)
                                    {
                                        isExistTrack = true;
                                        break;
                                    }
                                }
                                if (!isExistTrack)
                                {
                                    randArray[3] = 1;
                                }
                            }
                        }
                    }
                    //发射
                    for (int i = 0; i < index; i++)
                    {
                        // Entries beyond the current list are logged and skipped rather than
                        // indexed.
                        if (i >= mirrorList.Count)
                        {
                            Debug.LogError("i=" + i + "," + mirrorList.Count);
                            continue;
                        }
                        ThrowKnifeByKind(mirrorList[i], randArray[i], vecArray[i]);
                    }
                    // Emptying the list makes the next Ability0 summon a new ring instead of
                    // throwing again.
                    mirrorList.Clear();
                }));
            }
        }

        /// <summary>
        /// moveDir is the body-to-mirror offset captured before the throw. Kind ids outside 0–5
        /// match no case, so that mirror stays hidden and nothing is thrown.
        /// </summary>
        private void ThrowKnifeByKind(GameObject theLastOne, int kind, Vector3 moveDir)
        {
            switch (kind)
            {
                case 0:
                    NormalKnife(theLastOne, moveDir);
                    break;
                case 1:
                    TrackKnife(theLastOne, moveDir);
                    break;
                case 2:
                    LaserSameheightKnife(theLastOne, moveDir);
                    break;
                case 3:
                    TriangleDirKnife(theLastOne, moveDir);
                    break;
                case 4:
                    LaserPathKnife(theLastOne, moveDir);
                    break;
                case 5:
                    SameLineKnife(theLastOne, moveDir);
                    break;
            }
        }

        /// <summary>
        /// Tracks a stone until its DeathComponent reports death, at which point the handler
        /// removes it from timeStopList.
        /// </summary>
        private void AddStoneListener(GameObject stone)
        {
            timeStopList.Add(stone);

            stone.GetComponent<DeathComponent>().Died += (a) =>
            {
                timeStopList.Remove(stone);
            };
        }

        private void RemoveStoneFromBomb()
        {
            // Calls Die on each tracked stone in list order.
            for (int i = 0; i < timeStopList.Count; i++)
            {
                timeStopList[i].GetComponent<DeathComponent>().Die(null, null, true);
            }
        }

        /// <summary>
        /// Despawns the mirror and spawns a creep at its last position in the current room. The
        /// creep's AI brain is switched off for the first 0.5 seconds, and the creep is tracked as
        /// fog.
        /// </summary>
        private void NormalKnife(GameObject theLastOne, Vector3 moveDir)
        {
            var fog1 = theLastOne.transform;
            TrashMan.despawn(theLastOne);

            int creepId = 19903;
            var fog = UnitSpawnMgr.Instance.SpawnCreep(creepId, fog1.position, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
            fog.GetComponent<AiBrain>().enabled = false;
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () =>
            {
                fog.GetComponent<AiBrain>().enabled = true;
            }));
            AddFogListener(fog.gameObject);
        }

        /// <summary>
        /// Spawns one tracking bullet at the mirror and counts it in purpleKnifeCount until it
        /// dies. The bullet flies out, orbits the boss, and fires two danmaku patterns.
        /// </summary>
        private void TrackKnife(GameObject theLastOne, Vector3 moveDir)
        {
            purpleKnifeCount++;
            var bulletData = ConfigManager.Instance.GetBulletData(16109);
            var bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(bulletData.Prefab, bulletData.Id, UnitKind.Creep, theLastOne.transform.position, 1);
            var bullet = bullets[0];
            var bulletCmp = bullet.GetComponent<BulletCmp>();
            bulletCmp.Damage = 3f;
            bullet.Owner = this.bossController.Unit.Controller.Data;
            // Sets the destination 7 units from the boss along the throw direction. For a moveDir
            // of (3, 4), the normalized (0.6, 0.8) gives boss position + (4.2, 5.6).
            Vector3 targetPos = bossController.transform.position + moveDir.normalized * 7f;
            CircularMove circularMove = bullet.GetComponent<CircularMove>();
            // Orbiting is kept off during the tween so CircularMove does not fight DOMove. It is
            // switched on around the boss only after the 0.5 s delay and the 1 s flight.
            circularMove.enabled = false;
            circularMove.lookAtCenter = true;

            bullet.transform.DOMove(targetPos, 1f).SetDelay(0.5f).OnComplete(() =>
            {
                circularMove.RotateAroundTransform = bossController.transform;
                circularMove.enabled = true;
                bulletCmp.InitLifeTime();
                bulletCmp.StartLife();
                // Plays danmaku patterns 0 and 1 on the bullet 0.2 seconds after its orbit and
                // life have started.
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.2f, () =>
                {
                    bullet.GetComponent<DanmakuCmp>().Play(0);
                    bullet.GetComponent<DanmakuCmp>().Play(1);
                }));
            });
            bullet.GetComponent<DeathComponent>().Died += (a) =>
            {
                purpleKnifeCount--;
            };
        }

        /// <summary>
        /// Replaces the mirror with a creep that glides to 6 units from the boss along the throw
        /// direction. The creep's AI brain is switched off here and is not turned back on by this
        /// method.
        /// </summary>
        private void LaserSameheightKnife(GameObject theLastOne, Vector3 moveDir)
        {
            Vector3 targetPos = bossController.transform.position + moveDir.normalized * 6f;

            var fog1 = theLastOne.transform;
            TrashMan.despawn(theLastOne);

            int creepId = 19905;
            var fog = UnitSpawnMgr.Instance.SpawnCreep(creepId, fog1.position, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
            fog.GetComponent<AiBrain>().enabled = false;
            fog.transform.DOMove(targetPos, 1f).SetDelay(0.5f);
            AddFogListener(fog.gameObject);
        }

        /// <summary>
        /// Replaces the mirror with a creep that glides 7 units out. Once the creep arrives, it
        /// spawns 16 bullets, four along each of four evenly spaced directions. Each bullet flies
        /// to its slot, orbits the creep, and is killed when the creep dies.
        /// </summary>
        private void TriangleDirKnife(GameObject theLastOne, Vector3 moveDir)
        {
            Vector3 targetPos = bossController.transform.position + moveDir.normalized * 7f;

            var fog1 = theLastOne.transform;
            TrashMan.despawn(theLastOne);

            int creepId = 19906;
            var fog = UnitSpawnMgr.Instance.SpawnCreep(creepId, fog1.position, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);

            Vector2[] moveDirArray = NormalArray(4);
            int bulletCount = 16;
            int eachDirBulletCount = bulletCount / 4;
            Vector2[] posArray = new Vector2[bulletCount];
            float dis = 2f;
            for (int j = 0; j < 4; j++)
            {
                var dir0 = moveDirArray[j];
                dir0.Normalize();
                for (int i = 0; i < eachDirBulletCount; i++)
                {
                    // Slot index is j * 4 + i, with the distance growing by 2 per step. For
                    // example, j = 2 and i = 3 gives index 11 at targetPos + dir × 8, and each
                    // direction covers 2, 4, 6 and 8 units.
                    int index = j * 4 + i;
                    posArray[index] = (Vector2)targetPos + dir0 * dis * (i + 1);
                }
            }

            AddFogListener(fog.gameObject);

            fog.transform.DOMove(targetPos, 1f).SetDelay(0.5f).OnComplete(() =>
            {
                // If the creep's Data.IsActive is set on arrival, no bullets are spawned at all.
                if (fog.Data.IsActive)
                {
                    return;
                }
                //生成子弹
                var bulletData = ConfigManager.Instance.GetBulletData(16111);
                var bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(bulletData.Prefab, bulletData.Id, UnitKind.Creep, fog.transform.position, bulletCount);
                var dieCmp = fog.GetComponent<DeathComponent>();
                for (int i = 0; i < bulletCount; i++)
                {
                    var bullet = bullets[i];
                    var bulletCmp = bullet.GetComponent<BulletCmp>();
                    bulletCmp.Damage = 3f;
                    bullet.Owner = this.bossController.Unit.Controller.Data;
                    int index = i;
                    var targetMove = bullet.GetComponent<CircularMove>();
                    targetMove.enabled = false;
                    // Each bullet checks the flag again: it dies immediately if the flag is
                    // already set, and again when its own tween finishes if it became set
                    // meanwhile. Otherwise the bullet is tied to the creep's death.
                    if (fog.Data.IsActive)
                    {
                        bullet.GetComponent<DeathComponent>().Die(null, null, true);
                    }
                    else
                    {
                        bullet.transform.DOMove(posArray[index], 1f).OnComplete(() =>
                        {
                            targetMove.RotateAroundTransform = fog.transform;
                            targetMove.enabled = true;
                            bulletCmp.InitLifeTime();
                            bulletCmp.StartLife();
                            if (fog.Data.IsActive)
                            {
                                bullet.GetComponent<DeathComponent>().Die(null, null, true);
                            }
                            else
                            {
                                dieCmp.Died += (a) =>
                                {
                                    bullet.GetComponent<DeathComponent>().Die(null, null, true);
                                };
                            }
                        });
                    }

                }
            });
        }

        /// <summary>
        /// Sends one bullet from the mirror along the throw direction to the first
        /// BulletObjectLayer hit within 50 × |moveDir| units. When it lands, the bullet dies and a
        /// spread of bullets is spawned along the edge of the boss's move area.
        /// </summary>
        private void LaserPathKnife(GameObject theLastOne, Vector3 moveDir)
        {
            var bulletData = ConfigManager.Instance.GetBulletData(16112);
            var bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(bulletData.Prefab, bulletData.Id, UnitKind.Creep, theLastOne.transform.position, 1);
            var bullet = bullets[0];
            bullet.GetComponent<BulletCmp>().Damage = 3f;
            bullet.Owner = bossController.Unit.Controller.Data;
            Vector2 start = theLastOne.transform.position;
            var temp = start + (Vector2)moveDir * 50;
            var ray = Physics2D.Linecast(start, temp, 1 << GameLayers.BulletObjectLayer);
            var tempVec = ray.point;
            // Grows to double size in 0.5 seconds, which covers exactly the 0.5 second delay
            // before the move starts.
            bullet.transform.DOScale(new Vector3(2, 2, 1), 0.5f).SetEase(Ease.Linear);
            bullet.transform.DOMove(tempVec, 1).SetDelay(0.5f).SetEase(Ease.InCirc).OnComplete(() =>
            {
                bullet.GetComponent<DeathComponent>().Die(null, null, true);
                // MoveSpace is treated as relative to the boss, so it is shifted by the boss
                // position and the impact point is clamped into it.
                var rect = bossController.MoveSpace;
                rect.position += (Vector2)bossController.transform.position;
                tempVec.x = Mathf.Clamp(tempVec.x, rect.min.x, rect.max.x);
                tempVec.y = Mathf.Clamp(tempVec.y, rect.min.y, rect.max.y);
                var maxRadMoveDis = 15f;
                var nodeMoveDis = 3f;
                // 15 / 3 gives 5 steps in each direction, so src holds 1 + 2 × 5 = 11 points
                // spaced 3 units apart.
                var nodeMoveNum = Mathf.FloorToInt(maxRadMoveDis / nodeMoveDis);
                var xIsxMin = Mathf.Approximately(tempVec.x, rect.xMin);
                var xIsxMax = Mathf.Approximately(tempVec.x, rect.xMax);
                var yIsyMax = Mathf.Approximately(tempVec.y, rect.yMax);
                List<Vector2> src = new List<Vector2>();

                src.Add(tempVec);
                // On a left or right edge, points spread up and down. Overshoot past the top or
                // bottom is carried inward along that edge. For example, at x = xMin and y = yMax
                // − 4, step 1 gives y = yMax + 2, which becomes (xMin + 2, yMax).
                if (xIsxMin || xIsxMax)//在纵边
                {
                    for (var j = 0; j < nodeMoveNum; j++)
                    {
                        float x = tempVec.x;
                        float y = tempVec.y + nodeMoveDis * (j + 1);

                        if (y > rect.yMax)
                        {
                            var moveBulletDis = y - rect.yMax;
                            y = rect.yMax;
                            if (xIsxMin)
                            {
                                x += moveBulletDis;
                            }
                            else
                            {
                                x -= moveBulletDis;
                            }
                        }
                        var nextVec = new Vector2(x, y);
                        src.Add(nextVec);
                        x = tempVec.x;
                        y = tempVec.y - nodeMoveDis * (j + 1);
                        if (y < rect.yMin)
                        {
                            var moveBulletDis = rect.yMin - y;
                            y = rect.yMin;
                            if (xIsxMin)
                            {
                                x += moveBulletDis;
                            }
                            else
                            {
                                x -= moveBulletDis;
                            }
                        }
                        var nextVec1 = new Vector2(x, y);
                        src.Add(nextVec1);

                    }
                }
                else//在横边
                {

                    // On a top or bottom edge, points spread left and right. Overshoot past a side
                    // is carried down from the top edge or up from the bottom edge by the same
                    // amount.
                    for (var j = 0; j < nodeMoveNum; j++)
                    {
                        float x = tempVec.x - nodeMoveDis * (j + 1);
                        float y = tempVec.y;
                        if (x < rect.xMin)
                        {
                            var moveBulletDis = rect.xMin - x;
                            x = rect.xMin;
                            if (yIsyMax)
                            {
                                y -= moveBulletDis;
                            }
                            else
                            {
                                y += moveBulletDis;
                            }
                        }
                        var nextVec = new Vector2(x, y);
                        src.Add(nextVec);
                        x = tempVec.x + nodeMoveDis * (j + 1);
                        y = tempVec.y;
                        if (x > rect.xMax)
                        {
                            var moveBulletDis = x - rect.xMax;
                            x = rect.xMax;
                            if (yIsyMax)
                            {
                                y -= moveBulletDis;
                            }
                            else
                            {
                                y += moveBulletDis;
                            }
                        }
                        var nextVec1 = new Vector2(x, y);
                        src.Add(nextVec1);
                    }
                }

                var bulletData1 = ConfigManager.Instance.GetBulletData(16113);
                var bullets1 = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(bulletData1.Prefab, bulletData1.Id, UnitKind.Creep, tempVec, src.Count);
                for (var i = 0; i < src.Count; i++)
                {
                    bullets1[i].transform.position = src[i];
                    bullets1[i].Owner = bossController.Unit.Controller.Data;
                    var bulletComponent = bullets1[i].GetComponent<BulletCmp>();
                    bulletComponent.Damage = 3;
                    bulletComponent.InitLifeTime();
                    bulletComponent.StartLife();
                    var targetMoveCmp = bullets1[i].GetComponent<BaseMove>();
                    // Direction depends on which edge a point sits on, checked in this order: top
                    // moves down at 0.2–2, bottom moves up at 5–8, left moves right at 2–5. Any
                    // other point moves left at 2–5, and that includes the right edge. A top-left
                    // corner counts as top.
                    var horizontal = Mathf.Approximately(src[i].y, rect.yMax);
                    var vertical = Mathf.Approximately(src[i].y, rect.yMin);
                    var inverseHorizontal = Mathf.Approximately(src[i].x, rect.xMin);
                    Vector3 targetVec = new Vector3(0, 1, 0);
                    if (horizontal)
                    {
                        targetVec = Vector3.down * UnityEngine.Random.Range(0.2f, 2f);
                        targetVec.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                    }
                    else if (vertical)
                    {
                        targetVec = Vector3.up * UnityEngine.Random.Range(5, 8f);
                        targetVec.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                    }
                    else if (inverseHorizontal)
                    {
                        targetVec = Vector3.right * UnityEngine.Random.Range(2f, 5f);
                    }
                    else
                    {
                        targetVec = Vector3.left * UnityEngine.Random.Range(2f, 5f);
                    }
                    // The random x jitter on top and bottom points changes both the direction and
                    // the magnitude passed as the second argument.
                    targetMoveCmp.Move(targetVec.normalized, targetVec.magnitude);
                }
            });
        }

        /// <summary>
        /// 改为从原来固定方向开始随机方向按一定间隔分布，不然容易从一个方向击中玩家
        /// </summary>
        private Vector2[] NormalArray(int index)
        {
            // The first direction comes from insideUnitCircle, so its length is anywhere up to 1,
            // and callers normalize the results. Each later entry is that direction rotated by i ×
            // 360 / index through GeometryUtils.RotateVector2, which gives steps of 90 for index
            // 4.
            var firstAngle = UnityEngine.Random.insideUnitCircle;
            Vector2[] moveDirArray = new Vector2[index];
            float diffAngle = 360f / index;
            for (int i = 0; i < index; i++)
            {
                if (i == 0)
                {
                    moveDirArray[i] = firstAngle;
                }
                else
                {
                    moveDirArray[i] = GeometryUtils.RotateVector2(firstAngle, diffAngle * i);
                }
            }
            return moveDirArray;
        }

        /// <summary>
        /// Replaces the mirror with a creep spawned at its position and tracks it as fog. The throw
        /// direction is not used.
        /// </summary>
        private void SameLineKnife(GameObject theLastOne, Vector3 moveDir)
        {
            var fog1 = theLastOne.transform;
            TrashMan.despawn(theLastOne);

            int creepId = 19904;
            var fog = UnitSpawnMgr.Instance.SpawnCreep(creepId, fog1.position, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);

            AddFogListener(fog.gameObject);
        }

        /// <summary>
        /// Keeps the fog in fogList only while it lives, through a Died handler that removes it.
        /// </summary>
        private void AddFogListener(GameObject fog)
        {
            fogList.Add(fog);
            fog.GetComponent<DeathComponent>().Died += (a) =>
            {
                fogList.Remove(fog);
            };
        }

        /// <summary>
        /// 删除所有迷雾
        /// </summary>
        private void RemoveAllFog()
        {
            // Iterating from the end keeps the loop correct if Die raises Died immediately and the
            // handler removes that entry.
            for (int i = fogList.Count - 1; i >= 0; i--)
            {
                fogList[i].GetComponent<DeathComponent>().Die(null, null, true);
            }
        }

        /// <summary>
        /// After 0.5 seconds, runs count rounds. Each round spawns 4 bullets at targetPos, shows
        /// 0.5 second indicators along four spread directions, then aims each bullet's right axis
        /// along its direction and starts its life. With the defaults this lasts 0.5 + 3 × (0.5 +
        /// 1) = 5 seconds.
        /// </summary>
        private IEnumerator GreenKnife(Vector3 targetPos, int count = 3, float delayTime = 1f)
        {
            yield return new WaitForSeconds(0.5f);
            for (; count > 0; count--)
            {
                var indicatorAngles = NormalArray(4);
                var bulletData = ConfigManager.Instance.GetBulletData(16115);
                var bullets = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(bulletData.Prefab, bulletData.Id, UnitKind.Creep, targetPos, 4);
                for (int j = 0; j < indicatorAngles.Length; j++)
                {
                    ShowLaserIndicator(targetPos, indicatorAngles[j], 0.5f);
                }
                yield return new WaitForSeconds(0.5f);
                for (var k = 0; k < indicatorAngles.Length; k++)
                {
                    var indicatorAngle = indicatorAngles[k];
                    indicatorAngle.Normalize();
                    var bullet = bullets[k];
                    var bulletCmp = bullet.GetComponent<BulletCmp>();
                    bulletCmp.Damage = 3;
                    bullet.Owner = this.bossController.Unit.Controller.Data;
                    bulletCmp.InitLifeTime();
                    bullet.transform.right = indicatorAngle;
                    bulletCmp.StartLife();
                }
                yield return new WaitForSeconds(delayTime);
            }
        }

        /// <summary>
        /// Registers a TrashMan recycle bin for the indicator prefab the first time only. It then
        /// spawns an indicator at targetPos facing dir and despawns it when ShowLaserPath resolves.
        /// </summary>
        private void ShowLaserIndicator(Vector3 targetPos, Vector2 dir, float time)
        {
            string path = "weapon/LaserIndicator";
            GameObject prefab = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path);
            if (TrashMan.recycleBinForGameObjectName(path) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
            }
            var indicatorGo = TrashMan.spawn(path, new Vector3(), new Quaternion());
            var laserIndicator = indicatorGo.GetComponent<LaserIndicator>();
            indicatorGo.transform.position = targetPos;
            // Turns the direction into a z rotation. For example, dir (0, 1) gives atan2 = 90
            // degrees.
            laserIndicator.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            laserIndicator.ShowLaserPath(timeStopY, time, null).Done(() =>
            {
                TrashMan.despawn(indicatorGo);
            });
        }

        /// <summary>
        /// Kills tweens whose id is this component's instance id and stops every coroutine. Pending
        /// throws, danmaku delays and a waiting Ability0 resolve are therefore cancelled too. It
        /// also hides the orbit holder, kills tracked fog, and drops loot at the body.
        /// </summary>
        protected override void OnOrganDeath(Unit2 unit)
        {
            DOTween.Kill(GetInstanceID());
            StopAllCoroutines();
            danmakuCmp.StopAll();
            if (ghostKnife)
            {
                ghostKnife.gameObject.SetActive(false);
            }
            RemoveAllFog();

            bossController.DropItem(transform.position);
        }

        /// <summary>
        /// Halts the body in place: tweens on this transform are killed without completing, so it
        /// stays wherever it is. Coroutines, animation and danmaku stop, and velocity is zeroed.
        /// </summary>
        public void Stop()
        {
            transform.DOKill(false);
            StopAllCoroutines();
            SpineModel.StopAnimation();
            danmakuCmp.StopAll();
            Idle();

        }

        public void PlayWudi(System.Action callback)
        {
            StartCoroutine(UIWudi(callback));
        }

        private IEnumerator UIWudi(System.Action callback)
        {
            // Waits two frames before playing the non-looping "wudi" animation, then runs the
            // callback when that animation's promise is done.
            yield return null;
            yield return null;
            SpineModel.PlayAnimation("wudi", false, true).Done(isComplete =>
            {
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Health is shared with the boss. Phase 0 stops at 70% and phase 1 at 40%: health is
        /// raised back to the threshold and the next phase starts. For example, with max 1000, a
        /// hit to 650 in phase 0 sets 700 and phase 1, so one hit cannot skip a phase. Phase 2 has
        /// no floor.
        /// </summary>
        public override void OnTakeDamage(Unit2 source, DamageInfo info)
        {
            var hpUnit = bossController.Health.UnitData;
            if (hpUnit.Current <= 0)
            {
                bossController.GetComponent<DeathComponent>().Die(null, null, true);
            }

            switch (bossController.phase)
            {
                case 0:
                    if (hpUnit.Current <= 0.7f * hpUnit.Max)
                    {
                        hpUnit.Current = Mathf.CeilToInt(0.7f * hpUnit.Max);
                        bossController.SetPhase(1);
                    }
                    break;
                case 1:
                    if (hpUnit.Current <= 0.4f * hpUnit.Max)
                    {
                        hpUnit.Current = Mathf.CeilToInt(0.4f * hpUnit.Max);
                        bossController.SetPhase(2);
                    }
                    break;
            }
            // Refreshes the boss health display when the message UI exists.
            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetBossMessage(hpUnit, false, 0);
            }
        }

        /// <summary>
        /// Keeps the visible shield in step with the invincibility state set by the base class.
        /// </summary>
        public override void Invincible(bool invicible)
        {
            base.Invincible(invicible);
            if (invicible)
            {
                shieldCmp.EnableShield();
            }
            else
            {
                shieldCmp.DisableShield();
            }
        }
    }
}

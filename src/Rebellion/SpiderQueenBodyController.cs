/*
 * Runs the body part of a spider-queen boss: it sets up its weapon, danmaku and silk emitters from
 * the assigned boss controller, and offers nine attack routines, Ability0 to Ability8, each
 * returning a promise. Most attacks first call FastMove toward a random point near the boss's
 * position1. They then play a Spine animation whose event callback fires aimed bullet lines,
 * danmaku patterns, silk rings or summons, and fall back to Idle when it ends. Movement always
 * goes through Move and Idle, which set the Rigidbody2D velocity directly and hold the body still
 * while the unit data reports IsActive. Shared state is the silk list capped by MaxSilkNum, the
 * spider and pending-egg counters capped by maxSpider, and the summoning flag; Stop and
 * OnOrganDeath cancel the coroutines that drive all of them. Wakeup has to run before Ability5 can
 * stitch silks, since _shoot uses the bodies it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PositionBasedDynamics.Bodies;
using PositionBasedDynamics.Collisions;
using Promises;
using Rebellion.AssetBundles;
using Rebellion.Danmaku;
using UnityEngine;

namespace Rebellion {
    /// <summary>
    /// Unity adds WeaponCmp, AbilityCmp and InputCmp when this component is added, so the
    /// GetComponent calls in Awake can find them.
    /// </summary>
    [RequireComponent(typeof(WeaponCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    [RequireComponent(typeof(InputCmp))]
    public class SpiderQueenBodyController : BossOrganController
    {
        /// <summary>
        /// Velocity magnitude set by Move, multiplied by speedMultiple; every call in this class
        /// passes 1, giving 4 units per second.
        /// </summary>
        public float MovementSpeed = 4f;

        /// <summary>
        /// Horizontal gap that WalkTowardsPositionPromise keeps between the player's root bounds
        /// and each standing point it computes.
        /// </summary>
        public float AttackRange = 2.8f;

        private float _defenceStartTime = 3f;

        /// <summary>
        /// The body's velocity is only ever set directly, by Move, Idle, FastMove and Stop; no
        /// forces are applied in this class.
        /// </summary>
        private Rigidbody2D rigidbody2D;

        private WeaponCmp _weaponCmp;

        private AbilityCmp abilityCmp;
        
        private InputCmp _inputCmp;

        private SpiderQueenController _spiderQueenController;

        private DanmakuCmp _danmakuCmp;

        private ShieldCmp _shieldCmp;

        private Transform bullet;

        private Vector2[] _pos3;

        private GhostKnife _ghostKnife;

        /// <summary>
        /// Fire component of the child weapon set up in Start; its Firepoint gives the origin and
        /// fallback direction for aimed shots, while FireScale and GunpointHeight shape each
        /// spawned bullet.
        /// </summary>
        private Item.FireCmp _fireCmp;

        /// <summary>
        /// Position-based-dynamics body created in Wakeup; _shoot pins it to the player's transform
        /// and every silk is given _collisionBody as its stick target.
        /// </summary>
        private RigidBody _rigidBody;
        private CollisionBody _collisionBody;

        /// <summary>
        /// Silks created by Ability5; each silk's own Despawned handler removes it, so Count
        /// reflects the silks still alive.
        /// </summary>
        private List<SilkCmp> SilkList = new List<SilkCmp>();
        public int MaxSilkNum = 12;

        /// <summary>
        /// Radius of the random circle around position1 that the attacks pass to FastMove.
        /// </summary>
        public float moveRadius = 5f; // 环绕半径

        /// <summary>
        /// Filled from children in Start; the loop in _shoot indexes the eight ray lists by emitter
        /// index, so there can be at most eight emitters.
        /// </summary>
        private SilkEmitter[] silkEmitters;

        /// <summary>
        /// Set when the endless spawn coroutine starts so Ability3 starts it only once; only Stop
        /// clears it.
        /// </summary>
        private bool _summoning;
        
        /// <summary>
        /// The setter casts with as, so assigning a BossController that is not a
        /// SpiderQueenController leaves the field null.
        /// </summary>
        public override BossController Boss {
            get => _spiderQueenController;
            set => _spiderQueenController = value as SpiderQueenController;
        }

        /// <summary>
        /// Stats come from the boss, so this organ shares them rather than holding its own.
        /// </summary>
        public override Health2 Stats => _spiderQueenController.Stats;

        /// <summary>
        /// Caches components on this object; the lookup of Bullet goes through the child named
        /// Model, which has to exist.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            Transform model = transform.Find("Model");
            rigidbody2D = GetComponent<Rigidbody2D>();
            _weaponCmp = GetComponent<WeaponCmp>();
            abilityCmp = GetComponent<AbilityCmp>();
            _inputCmp = GetComponent<InputCmp>();
            _shieldCmp = GetComponent<ShieldCmp>();
            bullet = model.Find("Bullet");
        }

        /// <summary>
        /// Reads _spiderQueenController for health and emitter ownership, so Boss must be assigned
        /// before Start runs.
        /// </summary>
        protected override void Start() {
            base.Start();
            SpineModel.PlayAnimation("idle", true, true);

            DamageSource = new DamageInfo(4f, 0f, false, DamageKind.Normal, true);

            // Hits on this organ are applied to the boss's health component rather than a separate
            // pool.
            HurtCmp.HealthComponent = _spiderQueenController.Health;

            Damage2 damage = new Damage2(4f);
            
            // This Damage2 value of 4 is what the bullet-line ShootBullet reads back through
            // FindComponent<Damage2> as each bullet's damage.
            UnitCmp.Controller.Data.AddComponent(damage);

            UnitCmp.Controller.Data.AddComponent(new SecondaryStats(0));
            
            // The child WeaponController is initialised from creep weapon config 15080 and
            // equipped in slot 0; only its FireCmp is kept for aiming.
            Item.WeaponController weaponController = GetComponentInChildren<Item.WeaponController>();
            WeaponData weaponData = ConfigManager.Instance.GetCreepWeaponData(15080);
            Item.WeaponItem data = _weaponCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);
            weaponController.Init(data, UnitCmp.Controller.Data);
            _fireCmp = weaponController.GetComponent<Item.FireCmp>();
            _weaponCmp.EquipWeapon(data, 0);
            
            _danmakuCmp = GetComponent<DanmakuCmp>();
        
            // Each silk emitter is owned by the boss controller, not by this organ.
            silkEmitters = GetComponentsInChildren<SilkEmitter>();
            foreach(var silkEmitter in silkEmitters){
                silkEmitter.Owner = _spiderQueenController;
            }
        }

        /// <summary>
        /// 技能数量
        /// </summary>
        /// <returns></returns>
        public override int AbilityCount() {
            // Matches the nine methods Ability0 through Ability8.
            return 9;
        }

        /// <summary>
        /// Moves near position1, then on the attack1 event schedules eight volleys 0.5 s apart,
        /// each firing twelve random directions on danmaku slot 0 while facing the player.
        /// </summary>
        public IPromise2 Ability0() {
            Promise promise = new Promise();
            int count = 8;
            float interval = 0.5f;
            // insideUnitCircle returns a point of length below 1, so the target lies within
            // moveRadius (5) of position1, in the same space as localPosition, which FastMove
            // compares against.
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(
                () => {
                    Singleton<SoundManager>.Instance.PlayThrottled(57012, transform.position, false);
                    SpineModel.PlayAnimationWithEvent(
                        "attack1",
                        () => {
                            for (int i = 0; i < count; i++) {
                                float time = interval * i;
                                // time is computed per iteration, so volley i fires i × 0.5 s
                                // after the event: 0, 0.5 and so on up to 3.5 s for i = 7.
                                StartCoroutine(CoroutineExtensions.YieldDelay(this, time,
                                                              () => {
                                                                  // The player is read again at each volley, so the
                                                                  // facing follows the player's movement during the
                                                                  // attack.
                                                                  UnitController player = Boss.PlayerUnit;
                                                                  if (player != null) {
                                                                      SpineModel.Flip(player.transform.position - transform.position);
                                                                  }

                                                                  // Each of the twelve shots sets a random direction
                                                                  // on slot 0 just before that slot is played.
                                                                  for (int j = 0; j < 12; j++) {
                                                                      Vector2 direction = UnityEngine.Random.insideUnitCircle;
                                                                      _danmakuCmp.SetDirect(0, direction);
                                                                      _danmakuCmp.Play(0);
                                                                  }

                                                                  Singleton<SoundManager>.Instance.PlayThrottled(57009, transform.position, false);
                                                              }));
                            }
                        },
                        false, 1f, true).Then(
                        b => {
                            Idle();
                        });
                });
            // This 4 s timer (8 × 0.5) starts right away, so the promise resolves on its own
            // schedule and does not wait for the move or the animation to finish.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, interval * count, () => { promise.Resolve(); }));

            return promise;
        }

        /// <summary>
        /// Moves, then plays attack2; the first animation event only plays a wind-up sound and
        /// every later event fires a fan through ShootBullet(3). It resolves 1.2 s after the
        /// animation ends.
        /// </summary>
        public IPromise2 Ability1() {
            Promise promise = new Promise();
            float duration = 1.2f;
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(
                () => {
                    Singleton<SoundManager>.Instance.PlayThrottled(57002, transform.position, false);
                    // step is local to each run of the move callback, so the first-event check
                    // resets every time Ability1 runs.
                    int step = 0;
                    SpineModel.PlayAnimationWithEvent(
                        "attack2",
                        () => {
                            if (step == 0) {
                                Singleton<SoundManager>.Instance.PlayThrottled(57001, transform.position, false);
                                step++;
                                return;
                            }
                            Singleton<SoundManager>.Instance.PlayThrottled(57003, transform.position, false);
                            ShootBullet(3);
                        },
                        false, 1f, true).Then(
                        b => {
                            Singleton<SoundManager>.Instance.PlayThrottled(57010, transform.position, false);
                            Idle();
                            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () => { promise.Resolve(); }));
                        });
                });

            return promise;
        }

        /// <summary>
        /// 射击
        /// </summary>
        /// <param name="count"></param>
        private void ShootBullet(int count) {
            // Falls back to the firepoint's facing when there is no player; otherwise the centre
            // ray points from the firepoint to the player.
            Vector2 ray = (Vector2)_fireCmp.Firepoint.right;
            if (Boss.PlayerUnit != null)
            {
                Vector2 pos = (Vector2)_fireCmp.Firepoint.position;
                ray = ((Vector2)Boss.PlayerUnit.transform.position - pos).normalized;
            }
            // Fires 2 × count + 1 bullet lines of bullet 15065: the centre ray plus count rays on
            // each side, 15° apart. For count 3 and an aim of 0°, rays go at 0, 15, 30, 45, −15,
            // −30 and −45°.
            ShootBullet(ray, 15065);

            float aimDegrees = Mathf.Atan2(ray.y, ray.x) * Mathf.Rad2Deg;
            for (int i = 0; i < count; i++)
            {
                // The offset (i + 1) keeps the first side ray 15° away from the centre ray instead
                // of on top of it.
                float angle = (aimDegrees + 15 * (i + 1)) * Mathf.Deg2Rad;
                Vector2 newRay = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                newRay.Normalize();
                ShootBullet(newRay, 15065);
            }

            for (int i = 0; i < count; i++)
            {
                float angle = (aimDegrees - 15 * (i + 1)) * Mathf.Deg2Rad;
                Vector2 newRay = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                newRay.Normalize();
                ShootBullet(newRay, 15065);
            }
        }

        /// <summary>
        /// Shows a 0.5 s laser indicator, then spawns a line of bullets from the firepoint toward
        /// the first hit on BulletObjectLayer within 50 units. When bulletTransforms is given, each
        /// bullet is added to it in spawn order, and _shoot depends on that order.
        /// </summary>
        private void ShootBullet(Vector2 ray, int bulletID, List<Transform> bulletTransforms = null)
        {
            Vector2 direction = ray;
            direction.Normalize();
            float wait = 0.5f;

            // The indicator and the delayed spawn both use wait, so the bullets appear just as the
            // warning ends.
            ShowIndicator(direction, wait);
            // 等待扇形预警提示消失
            StartCoroutine(CoroutineExtensions.YieldDelay(this, wait, () => {
                Unit2 owner = Unit.Controller.Data;
                Vector2 point = _fireCmp.Firepoint.position;
                Vector2 end = point + direction * 50;
                // With no hit within 50 units, hit2D is the default struct and its point is the
                // zero vector, so the count is taken from the distance to the world origin.
                RaycastHit2D hit2D = Physics2D.Linecast(point, end, 1 << GameLayers.BulletObjectLayer);
                Vector2 p = hit2D.point;
                float distance = 1.5f;
                // Bullets are spaced 1.5 apart; for example, a hit 7.5 units away gives (int)(7.5
                // / 1.5) + 1 = 6 bullets.
                int bulletCount = (int)((p - point).magnitude / distance) + 1;
                float animTime = 0.5f;
                //特效方向
                float degrees = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                BulletData data = ConfigManager.Instance.GetBulletData(bulletID);
                for (int i = 0; i < bulletCount; i++) {
                    // waitTime grows by 3 per bullet (1.5 / 0.5), so bullet 2 gets 6; bullet 0 is
                    // given 0.1 instead of 0.
                    float waitTime = i * distance / animTime;
                    if (i == 0) {
                        waitTime = 0.1f;
                    }
                    // Every bullet spawns at the firepoint on the owner's team; only the wait
                    // passed to BaseMove.Move differs along the line.
                    UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(data.Prefab, data.Id, owner.Team, point);
                    unitController.transform.localScale = new Vector3(_fireCmp.FireScale, _fireCmp.FireScale, _fireCmp.FireScale);
                    unitController.GetComponent<DeathComponent>().DestoryOnDeath = true;
                    if(bulletTransforms != null){
                        bulletTransforms.Add(unitController.transform);
                    }
                    
                    unitController.transform.rotation = Quaternion.AngleAxis(degrees, Vector3.forward);
                    BulletCmp controller = unitController.GetComponent<BulletCmp>();
                    unitController.Owner = owner;
                    // Damage is read from the owner's Damage2 when the line fires, not when the
                    // attack starts.
                    controller.Damage = owner.FindComponent<Damage2>().Value;
                    controller.AdjustShadowPosition(_fireCmp.GunpointHeight);
                    unitController.GetComponent<BaseMove>().Move(direction, waitTime);
                    controller.InitLifeTime();
                    controller.StartLife();
                }
            }));
        }

        /// <summary>
        /// Registers a TrashMan recycle bin for the indicator prefab on first use, spawns one at
        /// the firepoint rotated to the direction, and despawns it once ShowLaserPath's promise
        /// completes.
        /// </summary>
        private void ShowIndicator(Vector2 direction, float duration)
        {
            string path = "weapon/LaserIndicator";
            
            GameObject prefab = AssetBundleManager.LoadAsset<GameObject>(path);
            if (TrashMan.recycleBinForGameObjectName(path) == null) {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, path));
            }

            GameObject indicatorObject = TrashMan.spawn(path, default(Vector3), default(Quaternion));
            LaserIndicator indicator = indicatorObject.GetComponent<LaserIndicator>();
            indicatorObject.transform.position = _fireCmp.Firepoint.position;
            indicator.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);

            indicator.ShowLaserPath(40, duration, null).Then(() => { TrashMan.despawn(indicatorObject); });
        }

        /// <summary>
        /// Moves, then on attack3's event aims danmaku slot 1 at the player, or along
        /// Firepoint.right when there is none; it resolves 1.2 s after the animation.
        /// </summary>
        public IPromise2 Ability2() {
            Promise promise = new Promise();
            float duration = 1.2f;
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(
                () => {
                    SpineModel.PlayAnimationWithEvent("attack3",
                        ()=>{
                            //射击
                            Vector2 ray = (Vector2)_fireCmp.Firepoint.right;
                            if (Boss.PlayerUnit != null)
                            {
                                Vector2 pos = (Vector2)_fireCmp.Firepoint.position;
                                ray = ((Vector2)Boss.PlayerUnit.transform.position - pos).normalized;
                            }
                            _danmakuCmp.SetDirect(1, ray);

                            _danmakuCmp.Play(1);
                        },
                        false, 1f, true).Then(
                        b => {
                            Idle();
                            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () => { promise.Resolve(); }));
                        });
                });

            return promise;
        }
        
        /// <summary>
        /// While _summoning is set, the call resolves at once without animating, so the spawn waves
        /// never run twice at the same time.
        /// </summary>
        public IPromise2 Ability3() {
            Promise promise = new Promise();
            if (_summoning)
            {
                promise.Resolve();
                return promise;
            }
            SpineModel.PlayAnimationWithEvent("attack4",
                ()=>{
                    // The coroutine runs on this component, so StopAllCoroutines in Stop or
                    // OnOrganDeath ends the waves.
                    StartCoroutine(_CreateStanceLigeh());
                        },
                        false, 1f, true).Then(
                        b => {
                            Idle();
                            // The promise resolves when attack4 ends; the waves keep running after
                            // it.
                            promise.Resolve();
                        });
            return promise;
        }

        /// <summary>
        /// The flag is set before the first wave. Boss.Dead is only checked between waves, every 8
        /// s, and each wave is two diagonal lines of 12 falling units.
        /// </summary>
        private IEnumerator _CreateStanceLigeh(){
            _summoning = true;
            while(!Boss.Dead){
                _createSpiders();

                _createSpiders2();
                
                yield return new WaitForSeconds(8f);
            }
        }

        /// <summary>
        /// Spawns 12 units of bullet 16096, 0.2 s apart, on a line rising to the right that starts
        /// 16 units left of the boss and MoveSpace.height + 10 above it. Unit i sits at (x + 2.5i,
        /// y + 1.5i), so the last is 27.5 right of and 16.5 above the first.
        /// </summary>
        private void _createSpiders(){
            int val = 12;
            Vector3 initPosition = this._spiderQueenController.transform.position;
            initPosition.y += _spiderQueenController.MoveSpace.height + 10;
            float x = initPosition.x - 16;
            float y = initPosition.y;
            float offsetX = 2.5f;
            float offsetY = 1.5f;
            BulletData data = ConfigManager.Instance.GetBulletData(16096);
            for(int i = 0;i < val;i++){
                float time = i * 0.2f;
                // index copies i because the for-loop variable is shared by every closure; without
                // the copy, every delayed spawn would read the final value.
                int index = i;
                StartCoroutine(CoroutineExtensions.YieldDelay(this, time,
                                    () => {
                                        // Each unit is spawned at the origin and moved into place
                                        // afterwards.
                                        UnitController unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(data.Prefab,data.Id,UnitKind.Creep,Vector2.zero,1)[0];
                                        float _x = x + index * offsetX;
                                        float _y = y + index * offsetY;
                                        Vector2 pos = new Vector2(_x,_y);
                                        unit.transform.position = pos;
                                        // 270° about z points the unit's right axis straight down.
                                        unit.transform.rotation = Quaternion.Euler(0, 0, 270);
                                        BulletCmp cmp = unit.GetComponent<BulletCmp>();
                                        unit.Owner = _spiderQueenController.Unit.Controller.Data;
                                        cmp.Damage = 3f;
                                        //方向
                                        Vector2 v = (Vector2.down);
                                        // Rotating (0, −1) by 10° gives a heading of −80°, about
                                        // (0.17, −0.98), so the units fall slightly to the right.
                                        cmp.StartMoveBullet(RotateVector(v, 10));
                                    }));
            }
        }

        /// <summary>
        /// Same as _createSpiders, but it starts 10 left and 15 above, steps down as it goes right
        /// (y − 1.5i), and heads at −100°, drifting left.
        /// </summary>
        private void _createSpiders2(){
            int val = 12;
            Vector3 initPosition = this._spiderQueenController.transform.position;
            initPosition.y += _spiderQueenController.MoveSpace.height + 15;
            float x = initPosition.x - 10;
            float y = initPosition.y;
            float offsetX = 2.5f;
            float offsetY = 1.5f;
            BulletData data = ConfigManager.Instance.GetBulletData(16096);
            for(int i = 0;i < val;i++){
                float time = i * 0.2f;
                int index = i;
                StartCoroutine(CoroutineExtensions.YieldDelay(this, time,
                                    () => {
                                        UnitController unit = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(data.Prefab,data.Id,UnitKind.Creep,Vector2.zero,1)[0];
                                        float _x = x + index * offsetX;
                                        float _y = y - index * offsetY;
                                        Vector2 pos = new Vector2(_x,_y);
                                        unit.transform.position = pos;
                                        unit.transform.rotation = Quaternion.Euler(0, 0, 270);
                                        BulletCmp cmp = unit.GetComponent<BulletCmp>();
                                        unit.Owner = _spiderQueenController.Unit.Controller.Data;
                                        cmp.Damage = 3f;
                                        //方向
                                        Vector2 v = (Vector2.down);
                                        cmp.StartMoveBullet(RotateVector(v, -10));
                                    }));
            }
        }
         /// <summary>
         /// Returns a unit vector at the input's angle plus angle degrees; the input's length is
         /// discarded. For (0, −1) and 10, the result points at −80°.
         /// </summary>
         private Vector2 RotateVector(Vector2 vector,float angle){
            float radians = (Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg + angle) * Mathf.Deg2Rad;
                return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
            }
        /// <summary>
        /// Toggles the collider and the first two children together; the object needs at least two
        /// children or GetChild throws.
        /// </summary>
        public void BosssVisible(bool visible){
            Collider2D collider2D = GetComponent<Collider2D>();
            collider2D.enabled = visible;
            Transform model = transform.GetChild(0);
            model.gameObject.SetActive(visible);
            Transform model2 = transform.GetChild(1); 
            model2.gameObject.SetActive(visible);
        }

        /// <summary>
        /// 创建蜘蛛怪
        /// </summary>
        private void _createSpider()
        {
            // With spawnCount 1, one offset is drawn in the ring between 4 and 6 units and redrawn
            // while shorter than 4. After 100 redraws the last sample is kept even if it is inside
            // 4.
            int spawnCount = 1;
            // Parent position plus local position equals the world position only when the parent
            // has no rotation or scale.
            Vector2 point = (Vector2)(this.transform.parent.position + transform.localPosition); 
            
            List<Vector2> points = new List<Vector2>();
            // 蜘蛛出场范围
            float spawnRadius = 6f;
            for (int i = 0; i < spawnCount; i++)
            {
                Vector2 offset = UnityEngine.Random.insideUnitCircle * spawnRadius;
                int tries = 0;
                while (offset.magnitude < 4f)
                {
                    offset = UnityEngine.Random.insideUnitCircle * spawnRadius;
                    tries++;
                    if (tries > 99)
                    {
                        break;
                    }
                }

                points.Add(offset +  point);
            }
            foreach (Vector2 spawnPoint in points)
            {
                // When no empty point is found, the slot that Ability6 reserved is given back, so
                // a failed spawn does not count toward maxSpider.
                Vector2? emptyPoint = MapSystem.Instance2.FindPointEmpty(spawnPoint, MapSystem.Instance2.Maps.CurrentRoomIndex);
                if(emptyPoint.HasValue){
                    // The egg arc starts from the parent position plus position1.
                    this.CreateSpider(Unit.Controller.Data, emptyPoint.Value, (Vector2)this.transform.parent.position + _spiderQueenController.position1);
                } else if (_spiderCount > 0) {
                    _spiderCount--;
                }
            }
            
        }
        /// <summary>
        /// root must be non-null, since root.Value is read without a check. A zero-damage
        /// projectile arcs from root to point over 1 s; on landing it dies and an egg creep spawns
        /// 0.3 below the point.
        /// </summary>
        private void CreateSpider(Unit2 owner, Vector2 point, Vector2? root = default){
            int eggCreepId = 10097;
            BulletData data = ConfigManager.Instance.GetBulletData(16098);
            UnitController[] unitControllers = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(data.Prefab,data.Id,UnitKind.Creep,root.Value,1);
            UnitController unitController = unitControllers[0];
            unitController.GetComponent<BulletCmp>().Damage = 0f;
            var parabolaMove = unitController.GetComponent<ParabolaMove>();
            Vector2 direction = point - root.Value;
            parabolaMove.Move(direction, direction.magnitude, 1f, move => {
                    unitController.GetComponent<DeathComponent>().Die(null, null, true);
                    UnitController giantSpider = UnitSpawnMgr.Instance.SpawnCreep(
                        eggCreepId,
                        point + new Vector2(0f, -0.3f),
                        MapSystem.Instance2.Maps.CurrentRoomIndex,
                        UnitKind.Creep,
                        false
                    );
                    GameObject spawnEffect = AssetBundleManager.GetRecycledGameObject("creep/SpawnBoxMonsterEffect", true);
                    spawnEffect.transform.position = giantSpider.transform.position;
                    TrashMan.despawnAfterDelay(spawnEffect, 3);
                    giantSpider.GetComponent<ModelSpineCmp>().PlayAnimation("dan", true, true);
                    Singleton<SoundManager>.Instance.PlayThrottled(57007, transform.position, false);
                    // _pendingEggs counts eggs still waiting on the 10 s timer, so Stop can return
                    // their slots when it cancels those timers.
                    _pendingEggs++;
                    StartCoroutine(CoroutineExtensions.YieldDelay(this, 10f, () => {
                        _pendingEggs--;
                        // Unity's overloaded != null also reports false once the object is
                        // destroyed. The egg hatches only if it still exists and its data is not
                        // active.
                        if (giantSpider != null && !giantSpider.Data.IsActive)
                        {
                        giantSpider.GetComponent<ModelSpineCmp>().PlayAnimationWithEvent("dan2", () => {
                            GameObject explosionEffect = AssetBundleManager.GetRecycledGameObject("creep/EggExplosionEffect", true);
                            explosionEffect.transform.position = giantSpider.transform.position;
                            TrashMan.despawnAfterDelay(explosionEffect, 3);
                            Singleton<SoundManager>.Instance.PlayThrottled(57006, transform.position, false);
                        },true, 1f, true).Then(bo=>{
                            giantSpider.GetComponent<DeathComponent>().Die(null, null, true);
                           int MonsterNum = 10071;
                           // After dan2 finishes, the egg dies and creep 10071 takes its place,
                           // keeping the slot until that creep dies.
                           UnitController MonsterSpider = UnitSpawnMgr.Instance.SpawnCreep(
                                MonsterNum,
                                giantSpider.transform.position,
                                MapSystem.Instance2.Maps.CurrentRoomIndex,
                                UnitKind.Creep,
                                false
                            );
                            // The count drops when the hatched creep dies, and it never goes
                            // below zero.
                            MonsterSpider.GetComponent<DeathComponent>().Died += killer => {
                                if (_spiderCount > 0) {
                                    _spiderCount--;
                                }
                            };
                        });
                        } else if (_spiderCount > 0) {
                            _spiderCount--;
                        }
                    }));
                });
        }

        /// <summary>
        /// Moves, then on attack5's event aims danmaku slot 2 at the player, or along
        /// Firepoint.right; it resolves 3 s after the animation.
        /// </summary>
        public IPromise2 Ability4() {
            Promise promise = new Promise();
            float duration = 3f;
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(
                () => {
                    SpineModel.PlayAnimationWithEvent(
                        "attack5",
                        () => {
                            Vector2 ray = (Vector2)_fireCmp.Firepoint.right;
                            if (Boss.PlayerUnit != null)
                            {
                                Vector2 pos = (Vector2)_fireCmp.Firepoint.position;
                                ray = ((Vector2)Boss.PlayerUnit.transform.position - pos).normalized;
                            }
                            _danmakuCmp.SetDirect(2, ray);

                            _danmakuCmp.Play(2);
                        },
                        false, 1f, true).Then(
                        b => {
                            Idle();
                            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () => { promise.Resolve(); }));
                        });
                });
            return promise;
        }
        
        public IPromise2 Ability5() {
            Promise promise = new Promise();
            // The cap is only checked before a run, and a run adds two silks per emitter.
            if(SilkList.Count >= MaxSilkNum){
                promise.Resolve();
                return promise;
            }
            // Eight directions 45° apart, counter-clockwise from +x. The diagonals have length √2,
            // but ShootBullet normalises them.
            Vector3[] directions = new Vector3[] {
                new Vector3(1, 0, 0),
                new Vector3(1, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(-1, 1, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(1, -1, 0)
            };
            // Unlike most attacks, this walks to position1 itself rather than to a random point
            // around it.
            MoveToCenter().Then(()=>{
                SpineModel.PlayAnimationWithEvent("attack6",()=>_shoot(directions),
                                                        false, 1f, true).Then(
                                                            b => {
                                                                Idle();
                                                                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () => { promise.Resolve(); }));
                                                            });
            });
            return promise;
        }

        /// <summary>
        /// Returns early without a player. Otherwise it pins _rigidBody to the player, fires eight
        /// rays of bullet 16093 while collecting each ray's bullets, then links neighbouring rays'
        /// 4th bullets into an inner silk ring and their 6th bullets into an outer ring.
        /// </summary>
        private void _shoot(Vector3[]directions){
            if (!_spiderQueenController.PlayerUnit) {
                return;
            }
            //为玩家绑定一个连线节点
            _rigidBody.ConstraintPosition(_spiderQueenController.PlayerUnit.transform, 0, default(Common.Mathematics.LinearAlgebra.Vector3d));
                // The size 8 matches the eight directions that Ability5 passes.
                List<Transform>[] bulletLists = new List<Transform>[8];
                for (int i = 0; i < directions.Length; i++)
                {
                    List<Transform> rayBullets = new List<Transform>();
                    bulletLists[i] = rayBullets;
                    ShootBullet(directions[i], 16093, rayBullets);
                }
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f,()=>{
                    Singleton<SoundManager>.Instance.PlayThrottled(57010, transform.position, false);
                }));
                // The lists fill only after ShootBullet's own 0.5 s delay, so this waits 1.1 s.
                // Index 5 needs six bullets per ray, which means a ray must reach at least 7.5
                // units before its hit.
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1.1f, ()=>{
                    Singleton<SoundManager>.Instance.PlayThrottled(57011, transform.position, false);
                List<Transform> enters = new List<Transform>();
                                        List<Transform> outs = new List<Transform>();
                                        for (int i = 0;i < 8;i++){
                                        int index = 3;
                                        enters.Add(bulletLists[i][index]);
                                        index = 5;
                                        outs.Add(bulletLists[i][index]);
                                        }
                                        for(int i = 0;i < silkEmitters.Length;i++){
                                            SilkEmitter silkEmitter = silkEmitters[i];
                                            SilkCmp enterSilk; 
                                            // The last emitter wraps around to ray 0 to close the
                                            // ring; with eight emitters, emitter 7 links ray 7 to
                                            // ray 0.
                                            if(i == (silkEmitters.Length-1)){
                                                enterSilk = silkEmitter.Stick(enters[i],enters[0],10f);
                                            }else{
                                                enterSilk = silkEmitter.Stick(enters[i],enters[i+1],10f);
                                            }
                                            enterSilk.SetStickTarget(_collisionBody);
                                            // Each handler removes only its own silk, so SilkList
                                            // shrinks as silks despawn.
                                            enterSilk.Despawned += (silk)=>{SilkList.Remove(enterSilk);};
                                            SilkList.Add(enterSilk);
                                    
                                            SilkCmp outSilk;
                                              if(i == (silkEmitters.Length-1)){
                                                outSilk = silkEmitter.Stick(outs[i],outs[0],10f);
                                            }else{
                                                outSilk = silkEmitter.Stick(outs[i],outs[i+1],10f);
                                            }
                                            outSilk.SetStickTarget(_collisionBody);
                                            outSilk.Despawned += (silk)=>{SilkList.Remove(outSilk);};
                                            SilkList.Add(outSilk);
                                        }
                                    }));
        }
        /// <summary>
        /// Summons a spider egg while fewer than maxSpider slots are taken. The slot is reserved at
        /// the animation event and released by _createSpider, CreateSpider or the hatched creep's
        /// death.
        /// </summary>
        public IPromise2 Ability6() {
            Promise promise = new Promise();
            // 击杀后计数，小于3后才生成
            if(_spiderCount >= maxSpider){
                promise.Resolve();
                return promise;
            }
            UnitController target = Boss.PlayerUnit;
            if(target){
                SpineModel.Flip((Vector2)(target.transform.position - transform.position));
            }
            SpineModel.PlayAnimationWithEvent("attack7", () => {
                    // Checked again because the count can change between the call and the
                    // animation event.
                    if(_spiderCount < maxSpider){
                        _spiderCount++;
                        _createSpider();
                        Singleton<SoundManager>.Instance.PlayThrottled(57008, transform.position, false);
                    }
                }, false, 1f, true).Then(
                b => {
                    Idle();
                    StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, () => { promise.Resolve(); }));
                });
            return promise;
        }
        
        /// <summary>
        /// Reserved spider slots: eggs in flight, eggs waiting to hatch, and hatched creeps still
        /// alive.
        /// </summary>
        private int _spiderCount = 0;
        /// <summary>
        /// Eggs whose 10 s timer is still running; Stop subtracts these from _spiderCount.
        /// </summary>
        private int _pendingEggs = 0;
        public int maxSpider = 3;

        /// <summary>
        /// Like Ability0, but with twelve volleys of eight shots. The 6 s timer (12 × 0.5) starts
        /// right away and is the only place that calls Idle and resolves.
        /// </summary>
        public IPromise2 Ability7() {
            Promise promise = new Promise();
            int count = 12;
            float interval = 0.5f;
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(        
            () => {
                    Singleton<SoundManager>.Instance.PlayThrottled(57012, transform.position, false);
                    SpineModel.PlayAnimationWithEvent(
                        "attack1",
                        () => {
                            for (int i = 0; i < count; i++) {
                                float time = interval * i;
                                StartCoroutine(CoroutineExtensions.YieldDelay(this, time,
                                                              () => {
                                                                  UnitController player = Boss.PlayerUnit;
                                                                  if (player != null) {
                                                                      SpineModel.Flip(player.transform.position - transform.position);
                                                                  }

                                                                  for (int j = 0; j < 8; j++) {
                                                                      Vector2 direction = UnityEngine.Random.insideUnitCircle;
                                                                      _danmakuCmp.SetDirect(0, direction);
                                                                      _danmakuCmp.Play(0);
                                                                  }
                                                                  Singleton<SoundManager>.Instance.PlayThrottled(57009, transform.position, false);
                                                              }));
                            }
                        },
                        false, 1f, true);
                });
            StartCoroutine(CoroutineExtensions.YieldDelay(this, interval * count, () => {
                Idle();
                promise.Resolve();
            }));

            return promise;
        }

        /// <summary>
        /// Same as Ability1, but with ShootBullet(4): nine rays, the centre ray plus four on each
        /// side out to ±60°.
        /// </summary>
        public IPromise2 Ability8() {
            Promise promise = new Promise();
            float duration = 1.2f;
            Vector2 movePoint = _spiderQueenController.position1 + UnityEngine.Random.insideUnitCircle * moveRadius;
            FastMove(movePoint).Then(
                () => {
                    Singleton<SoundManager>.Instance.PlayThrottled(57002, transform.position, false);
                    int step = 0;
                    SpineModel.PlayAnimationWithEvent(
                        "attack2",
                        () => {
                            if (step == 0) {
                                Singleton<SoundManager>.Instance.PlayThrottled(57001, transform.position, false);
                                step++;
                                return;
                            }
                            Singleton<SoundManager>.Instance.PlayThrottled(57003, transform.position, false);
                            ShootBullet(4);
                        },
                        false, 1f, true).Then(
                        b => {
                            Singleton<SoundManager>.Instance.PlayThrottled(57010, transform.position, false);
                            Idle();
                            StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () => { promise.Resolve(); }));
                        });
                });

            return promise;
        }
        
        
        //基础代码
        // 基础移动代码
        private IPromise2 WalkTowardsPositionPromise() {
            // Each poll steers toward a standing point AttackRange past the left or right edge of
            // the player's root bounds. It prefers the nearer point when that point is inside
            // MoveSpace, otherwise whichever is inside, and stops within 0.3 on both axes or when
            // neither point fits.
            Promise promise = new Promise();
            // interrupt is true only for the immediate first call, so the move animation is
            // requested once.
            bool interrupt = true;
            Rect moveSpace = _spiderQueenController.MoveSpace;
            // MoveSpace is stored relative to the boss, so it is shifted into world space before
            // the Contains tests.
            moveSpace.position += (Vector2)_spiderQueenController.transform.position;
            ConditionDelegate action = () => {
                if (Boss.Dead) {
                    Idle();
                    return true;
                }

                UnitController target = Boss.PlayerUnit;
                if (target) {
                    Rect rect = Geometry.GeometryUtil.ToRect(target.GetComponent<ModelCmp>().RootBounds);
                    Vector2 leftPoint = rect.center;
                    // For bounds centred at (0, 0) with width 2 and AttackRange 2.8, leftPoint is
                    // (−3.8, 0) and rightPoint is (3.8, 0).
                    leftPoint.x -= (rect.width / 2 + AttackRange);
                    Vector2 rightPoint = rect.center;
                    rightPoint.x += (rect.width / 2 + AttackRange);
                    Vector2 toLeft = leftPoint - (Vector2)transform.position;
                    Vector2 toRight = rightPoint - (Vector2)transform.position;
                    // 目标点到自己的距离
                    float leftSqrDistance = toLeft.sqrMagnitude;
                    // 目标点到自己的距离2
                    float rightSqrDistance = toRight.sqrMagnitude;
                    bool leftInSpace = moveSpace.Contains(leftPoint);
                    bool rightInSpace = moveSpace.Contains(rightPoint);
                    if (leftSqrDistance < rightSqrDistance && leftInSpace) {
                        if (Mathf.Abs(toLeft.x) < 0.3f && Mathf.Abs(toLeft.y) < 0.3f) {
                            Idle();
                            return true;
                        }
                        Move(toLeft, 1f, interrupt);
                        return false;
                    }

                    if (leftSqrDistance >= rightSqrDistance && rightInSpace) {
                        if (Mathf.Abs(toRight.x) < 0.3f && Mathf.Abs(toRight.y) < 0.3f) {
                            Idle();
                            return true;
                        }
                        Move(toRight, 1f, interrupt);
                        return false;
                    }

                    if (leftInSpace) {
                        if (Mathf.Abs(toLeft.x) < 0.3f && Mathf.Abs(toLeft.y) < 0.3f) {
                            Idle();
                            return true;
                        }
                        Move(toLeft, 1f, interrupt);
                        return false;
                    }

                    if (rightInSpace) {
                        if (Mathf.Abs(toRight.x) < 0.3f && Mathf.Abs(toRight.y) < 0.3f) {
                            Idle();
                            return true;
                        }
                        Move(toRight, 1f, interrupt);
                        return false;
                    }

                    Idle();
                    return true;
                }

                Idle();
                return true;
            };
            action.Invoke();
            // The closure captures the interrupt variable itself, so this change applies to every
            // later poll.
            interrupt = false;
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, action, () => { promise.Resolve(); }));
            return promise;
        }

        private IPromise2 MoveToCenter() {
            // Walks toward position1, measured against localPosition, until within 0.1. With the
            // boss dead or no player, it idles and finishes at once.
            Promise promise = new Promise();
            bool interrupt = true;
            ConditionDelegate action = () => {
                if (Boss.Dead) {
                    Idle();
                    return true;
                }

                if (Boss.PlayerUnit) {
                    Vector2 toCenter = _spiderQueenController.position1 - (Vector2)this.transform.localPosition;

                    if (toCenter.magnitude <= 0.1f) {
                        Idle();
                        return true;
                    }

                    Move(toCenter, 1f, interrupt);
                    return false;
                }

                Idle();
                return true;
            };
            action.Invoke();
            interrupt = false;
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, action, () => { promise.Resolve(); }));
            return promise;
        }
        /// <summary>
        /// 走到目标点，如果一次移动未达最低点，会进行周期性移动直到到达目标点
        /// </summary>
        /// <returns></returns>
        private IPromise2 FastMove(Vector2 forcePoint, bool interrupt = true) {
            // Unlike the other movers, interrupt stays fixed for every poll. With the default
            // true, each poll passes it to Move and arrival calls Idle; with false, arrival only
            // zeroes velocity. The arrival radius is 0.15 against localPosition, so forcePoint
            // must be in the parent's space.
            Promise promise = new Promise();
            ConditionDelegate action = () => {
                if (Boss.Dead) {
                    Idle();
                    return true;
                }

                if (Boss.PlayerUnit) {
                    Vector2 toTarget = forcePoint - (Vector2)this.transform.localPosition;
                    if (toTarget.magnitude <= 0.15f) {
                        if (interrupt) {
                            Idle();
                        }
                        rigidbody2D.velocity = Vector3.zero;
                        return true;
                    }
                    Move(toTarget, 1f, interrupt);
                    return false;
                }
                Idle();
                return true;
            };
            action.Invoke();
            StartCoroutine(CoroutineExtensions.YieldWaitUntil(this, action, () => { promise.Resolve(); }));
            return promise;
        }

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public void Move(Vector2 direction, float speedMultiple = 1, bool interrupt = false) {
            // Always turns to face the direction, even when movement is blocked below.
            SpineModel.Flip(direction);
            if (interrupt && !Unit.Controller.Data.IsActive) {
                SpineModel.PlayAnimation("move", true, true);
            }

            if (!Unit.Controller.Data.IsActive) {
                // Speed does not depend on the direction's length; for example, 4 × 1 gives 4
                // units per second.
                rigidbody2D.velocity = direction.normalized * MovementSpeed * speedMultiple;
            } else {
                rigidbody2D.velocity = Vector2.zero;
            }
        }

        /// <summary>
        /// 静止
        /// </summary>
        public void Idle(bool playAnimation = true) {
            // Velocity is zeroed in every case, but the idle animation plays only when requested
            // and the unit is not active.
            if (playAnimation && !Unit.Controller.Data.IsActive) {
                SpineModel.PlayAnimation("idle", true, true);
            }
            rigidbody2D.velocity = Vector2.zero;
        }

        public IPromise2 Wakeup() {
            Promise promise = new Promise();

            // Builds the body as a 0.68 cube at the player's position, so a player must exist when
            // Wakeup runs. The body is registered for collisions, and the promise resolves
            // immediately.
            _rigidBody = _spiderQueenController.Solver.CreateRidgidBody(new Bounds(_spiderQueenController.PlayerUnit.transform.position+new Vector3(0,0,0), new Vector3(0.68f,0.68f,0.68f)), 0.34f, 1, 1);
            
            _collisionBody = _spiderQueenController.Solver.AddCollisionBody(_rigidBody, false);
            promise.Resolve();
            return promise;
        }

        protected override void OnOrganDeath(Unit2 killer) {
            Singleton<SoundManager>.Instance.PlayThrottled(56016, transform.position, false);
            // Stops tweens keyed by this instance id, every coroutine (including spawn waves and
            // egg timers) and all danmaku before dropping items.
            DOTween.Kill(GetInstanceID(), false);
            StopAllCoroutines();
            _danmakuCmp.StopAll();
            if(_ghostKnife){
                _ghostKnife.gameObject.SetActive(false);
            }
            _spiderQueenController.DropItem(transform.position);

            GameObject deathEffect = AssetBundleManager.GetRecycledGameObject("boss/BossDeathEffect", true);
            deathEffect.transform.position = transform.position + new Vector3(0f,1.36f);
            CameraController.Instance.Shake(0.1f, 0f, 80, 4, CameraController.ShakeType.Displace);
            
            // The delayed shake is started after StopAllCoroutines, so that call does not cancel
            // it.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 4f, ()=> {
                CameraController.Instance.Shake(0.5f, 0f, 20, 1, CameraController.ShakeType.Displace);
            }));
        }

        public void Stop() {
            StopAllCoroutines();
            DOTween.Kill(transform);
            _danmakuCmp.StopAll();
            SpineModel.StopAnimation();
            _summoning = false;
            // Returns the slots held by eggs whose timers were just cancelled, clamped at zero;
            // for example, a count of 3 with 2 pending eggs leaves 1.
            _spiderCount = Mathf.Max(0, _spiderCount - _pendingEggs);
            _pendingEggs = 0;

            rigidbody2D.velocity = Vector2.zero;
            Idle();
        }

        /// <summary>
        /// 播放邪神出场动画
        /// </summary>
        /// <param name="onFinished"></param>
        public void PlayWudi(Action onFinished) {
            // onFinished runs once the wudi animation's promise completes.
            StartCoroutine(WaitingForPlayWudiToFinish(onFinished));
        }

        /// <summary>
        /// 播放邪神出场动画
        /// </summary>
        private IEnumerator WaitingForPlayWudiToFinish(Action onFinished) {
            // The two null yields wait two frames before the animation starts.
            yield return null;
            yield return null;

            SpineModel.PlayAnimation("wudi", false, true).Then(flag => {
                onFinished?.Invoke();
            });
        }

        /// <summary>
        /// 受伤时
        /// </summary>
        /// <param name="attacker"></param>
        /// <param name="source"></param>
        public override void OnTakeDamage(Unit2 attacker, DamageInfo source) {
            // Reads the shared health after the hit. Each phase floors health at its threshold and
            // advances: phase 0 at 84%, phase 1 at 67% and phase 2 at 33%; other phases have no
            // floor.
            Health2 healthCmp = _spiderQueenController.Health.UnitData;
            // This check runs before the phase clamp below, and the clamp is skipped once Current
            // is zero or below.
            if (healthCmp.Current <= 0) {
                _spiderQueenController.GetComponent<DeathComponent>().Die(null, null, true);
            }
            
            // One hit advances at most one phase; with Max 1000 in phase 0, a hit down to 500 is
            // floored to 840 and the phase becomes 1.
            switch (healthCmp.Current > 0 ? _spiderQueenController.phase : -1) {
                case 0:
                    if (healthCmp.Current <= 0.84f * healthCmp.Max) {
                        healthCmp.Current = Mathf.CeilToInt(0.84f * healthCmp.Max);
                        _spiderQueenController.SetPhase(1);
                    }
                    break;
                case 1:
                    if (healthCmp.Current <= 0.67f * healthCmp.Max) {
                        healthCmp.Current = Mathf.CeilToInt(0.67f * healthCmp.Max);
                        _spiderQueenController.SetPhase(2);
                    }
                    break;
                case 2:
                    if (healthCmp.Current <= 0.33f * healthCmp.Max) {
                        healthCmp.Current = Mathf.CeilToInt(0.33f * healthCmp.Max);
                        _spiderQueenController.SetPhase(3);
                    }
                    break;
            }

            // The boss UI is refreshed after the clamp, so it shows the floored value.
            if (BossMessageUI.Instance) {
                BossMessageUI.Instance.SetBossMessage(healthCmp, false, 0);
            }
        }

        /// <summary>
        /// The shield follows invincibility, and every time invincibility ends, PoisonImmune is
        /// added to the unit data.
        /// </summary>
        public override void Invincible(bool invincible) {
            base.Invincible(invincible);
            if (invincible) {
                // 无敌
                _shieldCmp.EnableShield();
            } else {
                _shieldCmp.DisableShield();
                UnitCmp.Controller.Data.AddStatus(UnitState2.PoisonImmune);
            }
        }
    }
}

/*
 * Drives a continuous laser shot. In every LateUpdate while the laser is live, the beam is rebuilt
 * as a polyline in LaserPoints, starting at the transform position and box-casting along
 * transform.right for up to Range units. Each cast hit goes to the bullet's collision component
 * with LastHitInfo set first. Handlers can then append points with AddNewHitPoint and cast again
 * with LaserPropagate, sharing one RemainingLength budget. A start, shining and ended state runs
 * from StartLife until LifeEndTime, locking weapon rotation and flip and consuming ammo meanwhile.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Rebellion.Item;
using Rebellion.Abilities;
using Utils;

namespace Rebellion
{
    [RequireComponent(typeof(LifeTimeCmp))]
    public class LaserBulletBaseCmp : BulletCmp
    {
        public LayerMask TargetLayer;
        public LayerMask InvincibleLayer;
        /// <summary>
        /// Overwritten from Data.LaserDamageInterval in SetUnit; a recorded unit can be damaged
        /// again only after more than this many seconds.
        /// </summary>
        [Range(1.0f / 60.0f, 10.0f)]
        public float DamageInterval;
        
        /// <summary>
        /// 消失以后不销毁，用于特定武器
        /// </summary>
        public bool DiscardAfterDead = true;
        /// <summary>
        /// 激光出现时左右翻转/旋转固定。击退效果等不影响
        /// </summary>
        public bool IsLockDirectInLife = true;
        /// <summary>
        /// 是否在HitObject时播放特效
        /// </summary>
        public bool PlayEffectOnhitObject = true;
        /// <summary>
        /// Total length the beam may cover across all its segments; SetUnit replaces it with the
        /// controller's NotifyingFloatStat and follows that stat's Changed event.
        /// </summary>
        [Range(1.0f, 100.0f)]
        public float Range = 40.0f;
        [Range(1.0f / 60.0f, 10.0f)]
        public float EffectInterval = 0.1f;
        /// <summary>
        /// Box-cast thickness across the beam, also used by LaserBulletCmp against OriSize.y for
        /// sprite scale.
        /// </summary>
        public float Width = 0.15f;
        
        /// <summary>
        /// Clock advanced by LateUpdate and reset in OnDead; LifeEndTime, NextEffectTime and the
        /// damage times are all measured on it.
        /// </summary>
        protected float ElapsedTime;
        protected float ShineTime;
        protected float LifeEndTime;
        protected float NextEffectTime;
        public Vector2 OriSize;


        protected float HeadAnimationLength;
        /// <summary>
        /// 射线碰撞到的第一个碰撞体信息
        /// </summary>
        protected RaycastHit2D LastHitInfo;
        /// <summary>
        /// Reset to Range each frame and reduced by AddNewHitPoint, so bounced and chained segments
        /// share one budget.
        /// </summary>
        protected float RemainingLength;
        protected BulletExplosionCmp Explosion;

        protected bool HasExplosion;
        protected BulletCollisionCmp Collision;

        protected ContinuousAmmoMeterCmp AmmoMeter;
        protected bool HasAmmoMeter;
        protected FireLaserCmp FireLaser;
        
        /// <summary>
        /// 碰撞点列表，第一个元素为原始发射点
        /// </summary>
        protected readonly List<Vector2> LaserPoints = new List<Vector2>();
        public List<Vector2> HitPoints => LaserPoints;
        
        /// <summary>
        /// 射线碰撞到的第一个碰撞体信息
        /// </summary>
        public RaycastHit2D LastHit => LastHitInfo;
        public float RemainingRange => RemainingLength;
        /// <summary>
        /// Maps each damaged unit to the ElapsedTime it was recorded at; LateUpdate prunes entries
        /// older than DamageInterval.
        /// </summary>
        protected Dictionary<UnitController, float> DamagedUnitTimes = new Dictionary<UnitController, float>();


        /// <summary>
        /// A laser keeps existing while it hits things, so dying on collision is turned off;
        /// without a BulletCollisionCmp this assignment throws.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Explosion = GetComponent<BulletExplosionCmp>();
            HasExplosion = Explosion != null;
            if (HasExplosion)
            {
                Explosion.EnableShakeCamera = false;
            }
            
            Collision = GetComponent<BulletCollisionCmp>();
            Collision.DieOnCollision = false;
        }


        public override void SetUnit(int id, UnitKind kind)
        {
            base.SetUnit(id, kind);
            InitLifeTime();
            
            DamageInterval = Data.LaserDamageInterval;
            
            var rangeStat = Controller.Data.GetOrAddComponent<NotifyingFloatStat>();
            Range = rangeStat.Value;
            rangeStat.Changed += OnRangeChanged;
        }

        private void OnRangeChanged(StatBase stat)
        {
            Range = (stat as NotifyingFloatStat).Value;
        }

        public override void InitLifeTime()
        {
            if (LifeTime)
            {
                LifeTime.Life = Config.Life;
            }
        }

        /// <summary>
        /// If ownerItem is null, the cached weapon parts are left unchanged. StartLife and EndLaser
        /// toggle weapon rotation only when FireLaser was found, and drive ammo only when a meter
        /// exists.
        /// </summary>
        public override void InitBullet(WeaponItem ownerItem)
        {
            AttachedItem = ownerItem;
            if (ownerItem != null)
            {
                var wCtrl = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(ownerItem.InstanceId);
                AmmoMeter = wCtrl.GetComponent<ContinuousAmmoMeterCmp>();
                FireLaser = wCtrl.GetComponent<FireLaserCmp>();
                HasAmmoMeter = AmmoMeter != null;
            }
        }


        /// <summary>
        /// ElapsedTime advances only at the end, so this frame's end checks use the time before its
        /// delta.
        /// </summary>
        void LateUpdate()
        {
            if (CurrentState != LaserState.ended)
            {
                UpdateLaserShape();
                if (DamagedUnits)
                {
                    DamagedUnits.Clear();                
                }

                // Start lasts one frame: the laser either ends at once or moves to shining and
                // starts its looping animation.
                if (CurrentState == LaserState.start)
                {
                    //特殊情况。当激光直接在发射即结束时
                    if (ElapsedTime >= LifeEndTime)
                    {
                        EndLaser();
                    }
                    else
                    {
                        // Adding one relies on the enum order start, shining, ended.
                        CurrentState = (LaserState) ((int) CurrentState + 1);
                        PlayStartAnimation();
                    }
                }
                else
                {
                    if (ElapsedTime >= LifeEndTime)
                    {
                        StopAnimations();
                        EndLaser();
                    }
                }
            }
            else
            {
                // Once ended, the polyline is emptied so HitPoints reports no beam.
                if (LaserPoints.Count > 0)
                {
                    LaserPoints.Clear();
                }
            }

            if (DamagedUnitTimes.Count > 0)
            {
                // ToArray copies the expired entries first, because removing from a dictionary
                // while enumerating it throws. Example: DamageInterval 0.2 and a unit recorded at
                // 1.0 mean the entry is dropped on the first frame where ElapsedTime exceeds 1.2.
                foreach (var entry in  DamagedUnitTimes.Where(pair => ElapsedTime - pair.Value > DamageInterval).ToArray())
                {
                    DamagedUnitTimes.Remove(entry.Key);                
                }

            }

            ElapsedTime += Time.deltaTime;

        }


        /// <summary>
        /// 进行激光更新
        /// </summary>
        protected virtual void UpdateLaserShape()
        {
            LaserPoints.Clear();
            LaserPoints.Add(transform.position);
            RemainingLength = Range;
            //只有当激光结束并触发了碰撞体时触发抖动
            if (LaserPropagate(transform.position, transform.right))
            {
                if (ShakeCamera)
                    ShakeCamera.Shake();
            }

            //激光到达碰撞点时，产生的连续碰撞特效
            if (HasExplosion && PlayEffectOnhitObject && ElapsedTime >= NextEffectTime)
            {
                // Index 0 is the origin, so effects play only at points after it. Example:
                // EffectInterval 0.1 and a round at 1.00 mean the next round waits until 1.10.
                for (int i = 1; i < LaserPoints.Count; i++)
                {
                    Explosion.HitObject(LaserPoints[i]);
                }

                NextEffectTime = ElapsedTime + EffectInterval;
            }
        }

        /// <summary>
        /// 激光传播方法
        /// 持续向外发射射线，如出现碰撞体则结束
        /// </summary>
        public bool LaserPropagate(Vector2 origin, Vector2 direction)
        {
            // A bounce or chain that has used up the budget adds no segment.
            if (RemainingLength <= 0)
            {
                return false;
            }

            // The box is Width wide and 0.01 thick, turned to the travel direction so it sweeps a
            // thin strip along the beam.
            float angle = GeometryUtils.SignedAngleBetween(Vector2.right, direction);
            var hits = Physics2D.BoxCastAll(origin, new Vector2(Width, 0.01f), angle, direction, RemainingLength,
                TargetLayer | InvincibleLayer);
            
            if (hits.Length > 0)
            {
                bool blocked = false;
                for (var i = 0; i < hits.Length; i++)
                {
                    // Set before the collision call so that handlers reading LastHit get this
                    // hit's point and normal.
                    LastHitInfo = hits[i];
                    //是否碰撞体为有效碰撞体
                    switch (Collision.Collision(hits[i].collider))
                    {
                        case HitResult.Pierce:
                        case HitResult.NotHit:
                            continue;
                        default:
                            //记录阻挡激光的碰撞体信息
                            blocked = true;
                            break;
                    }
                    break;
                }
                //如果没有阻挡性质碰撞体，让激光延伸至终点
                if (!blocked)
                {
                    LaserPoints.Add(origin + direction *
                                               RemainingLength);
                    RemainingLength = 0;
                }

                // True whenever anything was hit, even if every hit was pierced.
                return true;
            }
            // Example: origin (0,0), direction (1,0) and RemainingLength 40 give the end point
            // (40,0).
            LaserPoints.Add(origin + direction * RemainingLength);
            RemainingLength = 0;
            return false;
        }


        /// <summary>
        /// 添加新的碰撞点，同时记录射线剩余长度
        /// </summary>
        /// <param name="hitPoint"></param>
        public void AddNewHitPoint(Vector3 hitPoint)
        {
            // Needs an existing point, which UpdateLaserShape provides by adding the origin first.
            // Example: last point (0,0), hit (10,0) and a budget of 40 leave 30; a longer segment
            // clamps it to 0.
            Vector2 lastPoint = LaserPoints[LaserPoints.Count - 1];
            LaserPoints.Add(hitPoint);
            
            //计算剩余射线长度
            var lineLength = ((Vector2) hitPoint - lastPoint).magnitude;
            RemainingLength -= lineLength;
            if (RemainingLength < 0)
            {
                RemainingLength = 0;
            }
        }

        public void AddDamagedUnit(UnitController unit)
        {
            // Dictionary.Add throws on a duplicate key, so callers check DamagedUnit first, as
            // LaserBulletUnitCollisionCmp does.
            DamagedUnitTimes.Add(unit, ElapsedTime);
        }
        
        public bool DamagedUnit(UnitController unit)
        {
            return DamagedUnitTimes.ContainsKey(unit);
        }
        
        

        public virtual void InterruptShine()
        {

        }

        protected virtual void PlayStartAnimation()
        {

        }
        

        protected virtual void StopAnimations()
        {

        }




        /// <summary>
        /// Weapon rotation and flip are disabled under this object's name, and EndLaser re-enables
        /// them under the same name.
        /// </summary>
        public override void StartLife()
        {
            base.StartLife();
            controller.Data.IsActive = false;
            CurrentState = LaserState.start;
            //记录激光最终熄灭时间
            LifeEndTime = ElapsedTime + LifeTime.Life;
            if (IsLockDirectInLife && ItemRef != null && FireLaser != null)
            {
                var wCtrl = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(ItemRef.InstanceId);
                if (wCtrl)
                {
                    wCtrl.OnToggleRotation(name, false);
                    wCtrl.OnToggleFlip(name, false);
                }
            }

            if (HasAmmoMeter)
            {
                AmmoMeter.StartConsumeAmmo();
            }
        }

        /// <summary>
        /// Marks the laser ended so that LateUpdate stops reshaping it; callers check the state
        /// first so that this runs once per life.
        /// </summary>
        protected virtual void EndLaser()
        {
            if (HasAmmoMeter)
            {
                AmmoMeter.EndConsumeAmmo();
            }
            

            CurrentState = LaserState.ended;
            if (IsLockDirectInLife && ItemRef != null && FireLaser != null)
            {
                var wCtrl = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(ItemRef.InstanceId);
                if (wCtrl)
                {
                    wCtrl.OnToggleRotation(name, true);
                    wCtrl.OnToggleFlip(name, true);
                }
            }
        }
        /// <summary>
        /// Resets the clock so a reused instance starts fresh, and ends a live laser so ammo stops
        /// and the weapon is unlocked before base.OnDead.
        /// </summary>
        public override void OnDead(Unit2 damageFrom, Unit2 dieFrom)
        {
            DamagedUnitTimes.Clear();
            ElapsedTime = 0;
            NextEffectTime = 0;
            if (CurrentState != LaserState.ended)
            {
                StopAnimations();
                EndLaser();
            }
            
            if (DamagedUnits)
            {
                DamagedUnits.Clear();
            }
            base.OnDead(damageFrom, dieFrom);
        }

        public enum LaserState
        {
            start,
            shining,
            ended,
        }


        /// <summary>
        /// Starting as ended keeps LateUpdate idle until StartLife.
        /// </summary>
        protected LaserState CurrentState = LaserState.ended;

    }
}

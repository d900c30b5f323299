/*
 * Turns a bullet id into a configured bullet unit and keeps its movement and lifetime consistent
 * when its stats change at runtime. SetUnit is the entry point: it loads BulletData, builds a
 * Unit2 handler with data and stat components, resets the bullet-type flags, copies camera-shake
 * and lifetime settings, subscribes to the speed and range stats, and loads abilities. The Flags
 * bitmask is shared by the modifier callback hooked in Awake, the Enable/Disable methods and
 * GetDamageType. StartMoveBullet or StartBulletWithoutMove must run after SetUnit, because
 * InitLifeTime reads Config; both then raise Launched with the computed life.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(UnitController))]
    public class BulletCmp : UnitComponent, IBulletTarget, IBulletEvents, IDestroyListener
    {
        /// <summary>
        /// When true, OnEnable configures the bullet from the serialized BulletId and Team, so a
        /// bullet placed in a scene sets itself up without an explicit SetUnit call.
        /// </summary>
        public bool InScene;

        public int BulletId;

        public int DieSoundId;

        public UnitKind Team;

        public BlockKind BlockType;
        /// <summary>
        /// Names the ability table fetched from ConfigManager; LoadAbilities looks up each entry of
        /// Abilities in it.
        /// </summary>
        public string AbilityFile;

        public string[] Abilities;

        protected BulletData Config;

        [SerializeField]
        [InspectorLabel("KnockBackDistance")]
        private float _knockBackDistance;

        public bool KnockBack = true;

        [SerializeField]
        [InspectorLabel("KnockBackChance")]
        private int _knockBackChance;

        /// <summary>
        /// Write-only, and it forwards to Config, so a value assigned before SetUnit has loaded
        /// Config is dropped.
        /// </summary>
        public float KnockBackDistance
        {
            set
            {
                if (Config != null)
                {
                    Config.KnockbackDistance = value;
                }
            }
        }

        public int KnockBackChance
        {
            set
            {
                if (Config != null)
                {
                    Config.KnockbackChance = value;
                }
            }
        }

        /// <summary>
        /// Bitmask of bullet behaviours. ResetBulletType resets it to Normal, and the
        /// Enable/Disable methods and the modifier callback change individual bits.
        /// </summary>
        protected BulletFlags Flags;

        public BulletFlags BulletFlags => Flags;

        protected Damage2 DamageStat;

        public float addDamage = 0f;

        /// <summary>
        /// The getter reads the Damage2 stat that SetUnit fetches. The setter overwrites both Base
        /// and Value, so any modification already applied to Value is replaced.
        /// </summary>
        public float Damage
        {
            get
            {
                return DamageStat.Value;
            }
            set
            {
                DamageStat.Base = DamageStat.Value = value;
            }
        }

        protected Rebellion.Item.WeaponItem ItemRef;

        public Rebellion.Item.WeaponItem AttachedItem
        {
            get
            {
                return this.ItemRef;
            }
            set
            {
                this.ItemRef = value;
            }
        }

        /// <summary>
        /// Backing value for ShadowHeight; AdjustShadowPosition is the only writer.
        /// </summary>
        private float vh;
        public float ShadowHeight
        {
            get
            {
                return this.vh;
            }

            private set
            {
                this.vh = value;
            }
        }
        /// <summary>
        /// Raised with LifeTime.Life at the moment the bullet starts.
        /// </summary>
        public event Action<float> Launched;

        /// <summary>
        /// Raised with the new LifeTime.Life after a speed or range stat change has recomputed the
        /// remaining life.
        /// </summary>
        public event Action<float> LifeRecalculated;

        protected LifeTimeCmp LifeTime;
        public LifeTimeCmp LifeTimer => LifeTime;

        private bool hasLifeTime;

        protected ShakeCameraCmp ShakeCamera;

        protected bool HasShake;

        private GameObject shadowObject;

        protected BaseMove Mover;

        public BaseMove MoveBehaviour => Mover;

        protected DamagedUnitsCmp DamagedUnits;

        public BulletData Data => Config;


        private void OnEnable()
        {
            if (InScene)
            {
                this.SetUnit(BulletId, Team);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            var ModifierRef = GetComponent<UnitModifierCmp>();

            if (ModifierRef)
            {
                // Re-derives Fire, Poison, Chaining, Pierce and Bounce from the combined
                // attributes on every change and clears each bit whose attribute is absent. Bits
                // set earlier through EnableFire, EnablePoison and the other Enable methods are
                // therefore cleared on the next change.
                ModifierRef.AttributesChanged += () =>
                {
                    var flags = ModifierRef.CombinedAttributes;

                    if((flags & Rebellion.Abilities.AbilityAttribute.Fire) != 0)
                    {
                        Flags |= BulletFlags.Fire;
                    }
                    else
                    {
                        Flags &= ~BulletFlags.Fire;
                    }


                    if ((flags & Rebellion.Abilities.AbilityAttribute.Poison) != 0)
                    {
                        Flags |= BulletFlags.Poison;
                    }
                    else
                    {
                        Flags &= ~BulletFlags.Poison;
                    }


                    // Chaining is handled before Pierce. DisableChaining also clears Pierce, and
                    // the Pierce check then decides the final Pierce bit. With Chaining set but
                    // Pierce absent, DisablePierce clears the Pierce bit that EnableChaining set.
                    if ((flags & Rebellion.Abilities.AbilityAttribute.Chaining) != 0)
                    {
                        EnableChaining();
                    }
                    else
                    {
                        DisableChaining();
                    }


                    if ((flags & Rebellion.Abilities.AbilityAttribute.Pierce) != 0)
                    {
                        EnablePierce();
                    }
                    else
                    {
                        DisablePierce();
                    }

                    if ((flags & Rebellion.Abilities.AbilityAttribute.Bounce) != 0)
                    {
                        EnableBounce();
                    }
                    else
                    {
                        DisableBounce();
                    }
                };

            }

            LifeTime = GetComponent<LifeTimeCmp>();

            hasLifeTime = LifeTime != null;

            ShakeCamera = GetComponent<ShakeCameraCmp>();

            HasShake = ShakeCamera != null;

            // Looks up a child named "Shadow". The local variable hides the Component.transform
            // property, so base.transform is used for the bullet's own transform.
            Transform transform = base.transform.Find("Shadow");

            if (transform)
            {
                shadowObject = transform.gameObject;
            }

            Mover = GetComponent<BaseMove>();

        }

        public virtual void SetUnit(int bulletId, UnitKind team)
        {
            var data = ConfigManager.Instance.GetBulletData(bulletId);

            // An unknown id leaves the bullet as it was, including any earlier Config.
            if(data == null)
            {
                return;
            }

            this.Config = data;
            this.BulletId = bulletId;
            this.addDamage = 0f;

            var handler = new Unit2(bulletId, UnitKind2.Bullet, team);

            handler.AddComponent(new BulletDataHolder(data));

            handler.AddComponent(new ZeroFloatStat(1f));

            // The range stat starts at the configured range; GetMoveRange and the range listener
            // below read this stat.
            handler.AddComponent(new NotifyingFloatStat(data.Range));


            // The controller is initialised before the Controller.Data lookups below, which fetch
            // stats from the unit data.
            controller.Init(handler);

            ResetBulletType();

            if (HasShake)
            {
                this.ShakeCamera.Offset = data.Offset;

                this.ShakeCamera.Damping = data.Damping;

                this.ShakeCamera.Frequency = data.Frequency;

                this.ShakeCamera.Duration = data.Duration;

            }

            if (hasLifeTime)
            {

                this.LifeTime.ExplosionOnDie = data.LifeEndExplode;
            }


            this.DamageStat = Controller.Data.GetOrAddComponent<Damage2>();

            var speedStat           = Controller.Data.GetOrAddComponent<BulletSpeedMultiplier2>();
            // Each SetUnit call captures its own lastSpeed and lastRange and attaches new
            // listeners to that call's stats. Later changes are scaled relative to these
            // baselines.
            var lastSpeed      = speedStat.Value;

            // Runs only while the bullet is alive, that is, while the elapsed time is in [0,
            // Life). The listener computes the distance still left at the current speed and scales
            // the speed by newMultiplier / lastMultiplier. It then sets Life to the time that
            // distance takes at the new speed. Example: the multiplier goes from 1 to 2 and the
            // current speed is 10, so the new speed is 20 and the same remaining distance takes
            // half the time.
            speedStat.Changed       += (prev) =>
            {
                if(LifeTime != null && LifeTime.ElapsedTime >= 0 && LifeTime.ElapsedTime < LifeTime.Life)
                {
                    Vector3 velocity = Mover.GetVelocity();

                    float curSpeed = velocity.magnitude;

                    // A stationary bullet has no direction to rescale, and returning here also
                    // avoids dividing by curSpeed below.
                    if (Mathf.Approximately(curSpeed, 0f))
                    {
                        return;
                    }

                    float remainMoveRange = Mover.CalcMoveRange(curSpeed, LifeTime.Life - Mover.GetElapsedTime());
                     
                    float newSpeed;

                    // A zero previous multiplier gives no usable ratio, so the current speed is
                    // kept.
                    if (Mathf.Approximately(lastSpeed, 0f))
                    {
                        newSpeed = curSpeed;
                    }
                    else
                    {
                        float scale = speedStat.Value / lastSpeed;

                        newSpeed = curSpeed * scale;
                    }

                    // Keeps the direction and changes only the magnitude.
                    Vector3 newVelocity = velocity * newSpeed / curSpeed;

                    Mover.Move(newVelocity.normalized, newVelocity.magnitude);

                    LifeTime.Life = Mover.CalcLifeTime(newVelocity.magnitude, remainMoveRange);

                    // Life now holds only the time still remaining, so the life timer is
                    // restarted.
                    LifeTime.StartLife();

                    lastSpeed = speedStat.Value;

                    if(LifeRecalculated != null)
                    {
                        LifeRecalculated(LifeTime.Life);
                    }
                }
            };


            var rangeStat           = Controller.Data.GetOrAddComponent<NotifyingFloatStat>();
            var lastRange     = rangeStat.Value;

            // Keeps the distance already flown and applies the new total range to the rest.
            // Example: lastRange is 10 and 4 remains, so 6 has been spent. If the range rises to
            // 15, the bullet gets 15 - 6 = 9 more units, converted back to a life at unchanged
            // speed.
            rangeStat.Changed       += (prev) =>
            {
                if (LifeTime != null && LifeTime.ElapsedTime >= 0 && LifeTime.ElapsedTime < LifeTime.Life)
                {
                    float currentSpeed      = Mover.GetSpeed();

                    float remainMoveRange   = Mover.CalcMoveRange(currentSpeed, LifeTime.Life - Mover.GetElapsedTime());

                    float spentMoveRange    = lastRange - remainMoveRange;

                    float newMoveRange      = rangeStat.Value - spentMoveRange;

                    // Re-issues the move with the same direction and speed, so only the lifetime
                    // changes.
                    Mover.Move(Mover.GetDirect(), currentSpeed);

                    LifeTime.Life        = Mover.CalcLifeTime(currentSpeed, newMoveRange);

                    LifeTime.StartLife();

                    lastRange = rangeStat.Value;

                    if (LifeRecalculated != null)
                    {
                        LifeRecalculated(LifeTime.Life);
                    }
                }
            };

            LoadAbilities();
        }

        /// <summary>
        /// Clears every flag, including those set by modifiers or Enable calls. PierceType 2 then
        /// restores Pierce as a built-in behaviour.
        /// </summary>
        public void ResetBulletType()
        {
            Flags = BulletFlags.Normal;

            if (Config.PierceType == 2)
            {
                EnablePierce();
            }
        }

        public virtual void InitBullet(Rebellion.Item.WeaponItem item)
        {
            this.ItemRef = item;
        }

        public virtual void StartLife()
        {
            if (hasLifeTime)
            {
                this.LifeTime.StartLife();
            }
        }

        public void SetLife(float life)
        {
            if (hasLifeTime)
            {
                this.LifeTime.Life = life;
            }
        }

        public void EnableCritical()
        {
            Flags |= BulletFlags.Critical;
        }

        public void EnableBounce()
        {
            Flags |= BulletFlags.Bounce;
        }

        public void DisableBounce()
        {
            Flags &= ~BulletFlags.Bounce;
        }

        /// <summary>
        /// PierceType 1 adds damaged-unit tracking without setting the Pierce bit. The DamagedUnits
        /// field is assigned only when this call adds the component; an existing component is not
        /// stored.
        /// </summary>
        public void EnablePierce()
        {
            if(Config.PierceType != 1)
            {
                Flags |= BulletFlags.Pierce;
            }

            if (gameObject.GetComponent<DamagedUnitsCmp>() == null)
            {
                DamagedUnits = gameObject.AddComponent<DamagedUnitsCmp>();
            }
        }

        public void DisablePierce()
        {
            Flags &= ~BulletFlags.Pierce;
        }

        /// <summary>
        /// Chaining always sets Pierce too, regardless of PierceType, and ensures a DamagedUnitsCmp
        /// exists.
        /// </summary>
        public void EnableChaining()
        {
            Flags |= BulletFlags.Pierce;

            Flags |= BulletFlags.Chaining;

            if (gameObject.GetComponent<DamagedUnitsCmp>() == null)
            {
                DamagedUnits = gameObject.AddComponent<DamagedUnitsCmp>();
            }
        }

        /// <summary>
        /// Also clears Pierce, even when Pierce was enabled on its own.
        /// </summary>
        public void DisableChaining()
        {
            Flags &= ~BulletFlags.Pierce;
            Flags &= ~BulletFlags.Chaining;
        }

        public void EnablePoison()
        {
            Flags |= BulletFlags.Poison;
        }

        public void EnableFire()
        {
            Flags |= BulletFlags.Fire;
        }

        public void EnableIce()
        {
            Flags |= BulletFlags.Ice;
        }

        public void EnablePoisonAdd()
        {
            Flags |= BulletFlags.PoisonAdd;
        }

        public void EnableIceAdd()
        {
            Flags |= BulletFlags.IceAdd;
        }

        /// <summary>
        /// A BulletShadow component on the shadow receives the height. Without one, the shadow
        /// object is placed height units below the bullet on the y axis.
        /// </summary>
        public virtual void AdjustShadowPosition(float height)
        {
            ShadowHeight = height;

            if (shadowObject)
            {
                BulletShadow shaodw = shadowObject.GetComponent<BulletShadow>();

                if (shaodw)
                {
                    shaodw.BulletHeight = height;
                }
                else
                {
                    Vector3 ldpos = base.transform.position;
                    ldpos.y -= height;
                    shadowObject.transform.position = ldpos;
                }
            }
        }

        /// <summary>
        /// Does nothing without an ability file or an AbilityCmp. Each ability is created against
        /// this unit's data, with -1 as its last argument, and added to the AbilityCmp.
        /// </summary>
        protected void LoadAbilities()
        {
            if (string.IsNullOrEmpty(AbilityFile))
            {
                return;
            }

            var ability = GetComponent<AbilityCmp>();

            if (!ability)
            {
                return;
            }

            var dic = ConfigManager.Instance.GetAbilities(AbilityFile);

            foreach (var abl in Abilities)
            {
                var unitAbl = new Rebellion.Abilities.Ability3(abl, dic[abl], controller.Data, -1);

                ability.AddAbility(unitAbl);
            }
        }

        public virtual void OnDead(Unit2 unit, Unit2 killer)
        {
            // A DieSoundId of 0 means no death sound.
            if (DieSoundId != 0)
            {
                Singleton<SoundManager>.Instance.PlayThrottled(DieSoundId, base.transform.position, false);
            }
        }

        public virtual void OnDestroyed(Unit2 unit, bool isDestroyed)
        {
            // Drops the reference to the firing weapon when the unit is destroyed.
            ItemRef = null;
        }

        /// <summary>
        /// Maps only Critical, PoisonAdd and IceAdd onto DamageKind; the target is not used.
        /// Example: Critical | Fire yields Critical only.
        /// </summary>
        public DamageKind GetDamageType(UnitController target)
        {
            return ((Flags & BulletFlags.Critical) != 0 ? DamageKind.Critical : 0) | ((Flags & BulletFlags.PoisonAdd) != 0 ? DamageKind.PoisonAdd : 0) | ((Flags & BulletFlags.IceAdd) != 0 ? DamageKind.IceAdd : 0);
        }

        /// <summary>
        /// Editor context-menu helper that logs the current damage and addDamage.
        /// </summary>
        [ContextMenu("Show Damage")]
        private void ShowDamage()
        {
            Debug.LogError($"damage:{Damage},{addDamage}");
        }

        /// <summary>
        /// Starts motion first, then computes and starts the life, and only then raises Launched,
        /// so listeners see the final Life.
        /// </summary>
        public void StartMoveBullet(Vector3 direction)
        {
            this.Mover.Run(direction);

            this.InitLifeTime();

            this.StartLife();

            if(Launched != null)
            {
                Launched(LifeTime.Life);
            }
        }

        public void StartBulletWithoutMove()
        {
            InitLifeTime();

            this.StartLife();

            if (Launched != null)
            {
                Launched(LifeTime.Life);
            }
        }

        /// <summary>
        /// With no positive range, the configured Life is used. Otherwise Life is the travel time
        /// for Range at Speed, falling back to Life when that time is non-positive or equals
        /// float.MaxValue.
        /// </summary>
        public virtual void InitLifeTime()
        {
            if (hasLifeTime)
            {
                if(Config.Range <= 0)
                {
                    this.LifeTime.Life = Config.Life;
                }
                else
                {
                    var t = Mover.CalcLifeTime(Config.Speed, Config.Range);

                    if(t <= 0 || Mathf.Approximately(t, float.MaxValue))
                    {
                        this.LifeTime.Life = Config.Life;
                    }
                    else
                    {
                        this.LifeTime.Life = t;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current value of the range stat, which may differ from Config.Range after
        /// modifiers.
        /// </summary>
        public float GetMoveRange()
        {
            return Controller.Data.GetOrAddComponent<NotifyingFloatStat>().Value;
        }
    }
}

/*
 * Base for weapon firing components. Awake and Start resolve the fire and effect points, and Init
 * picks up the owner's crit, movement, model and shake components. Fire applies recoil and camera
 * shake; FireBulletCmp calls it first, while the laser and particle subclasses replace it.
 * CalcShootDirection turns AimDirection plus random spread into the shot direction, and the
 * ability helpers raise the owner's events on each spawned bullet unit. Init must run before Fire
 * or CalcShootDirection, since both read the weapon item it stores.
 */
using Rebellion.Abilities;
using Utils;
using UnityEngine;

namespace Rebellion.Item
{
    [RequireComponent(typeof(WeaponDamageCmp))]
    public class FireCmp : WeaponComponent, IChargeable, IAimable
    {
        /// <summary>
        /// If weapon is rotatable
        /// </summary>
        public bool Rotatable = true;
        [SerializeField]
        protected Transform _firepoint;
        public Transform Firepoint
        {
            get { return _firepoint; }
            set { _firepoint = value; }
        }
        [SerializeField]
        protected Transform _effectpoint;
        /// <summary>
        /// The point of particle.
        /// </summary>
        public Transform Effectpoint
        {
            get { return _effectpoint; }
            set { _effectpoint = value; }
        }

        /// <summary>
        /// Size factor for what the weapon emits, exposed as FireScale: bullet scale, laser width
        /// and moon count.
        /// </summary>
        protected float Scale = 1f;
        public float FireScale
        {
            get { return Scale; }
            set { Scale = value; }
        }

        [SerializeField, InspectorLabel("BulletId")]
        protected int _buleltId;
        public int BulletId
        {
            get { return _buleltId; }
            set
            {
                // Setting the id also loads BulletInfo, which subclasses read for the bullet
                // prefab after Init.
                _buleltId = value;
                BulletInfo = ConfigManager.Instance.GetBulletData(_buleltId);
            }
        }

        protected BulletData BulletInfo;

        WeaponItem _itemData;

        protected CritCmp Crit;
        protected bool HasCrit;

        protected WeaponDamageCmp Damage;
        protected FireEffectCmp Effect;
        protected bool HasEffect;
        MovementCmp _movementCmp;
        bool _hasMovementCmp;
        ShakeCameraCmp _shake;
        bool _hasShake;
        protected AmmoMeterCmp AmmoMeter;
        protected bool HasAmmoMeter;

        public virtual Vector2 AimDirection
        {
            // Non-rotatable weapons use the last direction given to OnAim. Rotatable ones use the
            // tracked direction when tracking is on and its length exceeds 0.001; otherwise they
            // use the fire point's right axis.
            get
            {
                if (Rotatable)
                {
                    if (_enableDirTracker)
                    {
                        if (_trackedDirection.magnitude <= 0.001f)
                            return _firepoint.right;
                        else
                            return _trackedDirection;
                    }
                    else
                        return _firepoint.right;
                }

                else
                    return _notRotatableAimDirection;
            }
        }

        public float GunpointHeight = 0.75f;

        Vector2 _notRotatableAimDirection;
        Vector2 _trackedDirection;
        bool _enableDirTracker;

        protected override void Awake()
        {
            base.Awake();

            Effect = GetComponent<FireEffectCmp>();
            HasEffect = Effect != null;

            Damage = GetComponent<WeaponDamageCmp>();

            AmmoMeter = GetComponent<AmmoMeterCmp>();
            HasAmmoMeter = AmmoMeter != null;

            _shake = GetComponent<ShakeCameraCmp>();
            _hasShake = _shake != null;

            // Children named "Gunpoint" and "Firepoint" are found by name. If only Gunpoint
            // exists, a Firepoint is created under the same parent at x 0, with Gunpoint's local y
            // and rotation.
            _effectpoint = transform.Find("Gunpoint");
            _firepoint = transform.Find("Firepoint");

            if (!(bool)_firepoint && _effectpoint)
            {
                var gunPoint = new GameObject("Firepoint");
                _firepoint = gunPoint.transform;
                _firepoint.parent = _effectpoint.parent;
                _firepoint.localPosition = new Vector2(0, _effectpoint.localPosition.y);
                _firepoint.rotation = _effectpoint.rotation;
            }
        }

        void Start()
        {
            // Fallback for models whose gun point is at "Model/GunPoint"; it builds a missing
            // Firepoint the same way.
            if (!(bool)_effectpoint)
            {
                _effectpoint = transform.Find("Model/GunPoint");
                if (!(bool)_firepoint)
                {
                    var gunPoint = new GameObject("Firepoint");
                    _firepoint = gunPoint.transform;
                    _firepoint.parent = _effectpoint.parent;
                    _firepoint.localPosition = new Vector2(0, _effectpoint.localPosition.y);
                    _firepoint.rotation = _effectpoint.rotation;
                }
            }
        }

        public virtual void Init(WeaponItem itemData, Unit2 controller)
        {
            _itemData = itemData;

            // Goes through the BulletId setter so BulletInfo is loaded here.
            BulletId = itemData.WeaponData.BulletId;

            Crit = controller.GetSceneComponent<CritCmp>();
            HasCrit = Crit != null;

            _movementCmp = controller.GetSceneComponent<MovementCmp>();
            _hasMovementCmp = _movementCmp != null;

            ModelCmp modelCmp = controller.GetSceneComponent<ModelCmp>();
            // The model aims with the fire point, and each aim change it reports is kept by
            // OnChangedAim for AimDirection.
            modelCmp.AimTransform = _firepoint;
            modelCmp.AimDirectionChanged += OnChangedAim;

            if (_hasShake)
            {
                // Copies damping, duration, frequency and offset from the item's GunData into the
                // shake component.
                GunData cameraData = (itemData as GunItem).GunData;
                _shake.Damping = cameraData.Damping;
                _shake.Duration = cameraData.Duration;
                _shake.Frequency = cameraData.Frequency;
                _shake.Offset = cameraData.Offset;
            }
        }
        /// <summary>
        /// Shooting a bullet
        /// </summary>
        public virtual void Fire()
        {
            // Recoil applies only to primary guns held by a hero. It pushes opposite the
            // firepoint's right axis, scaled by Recoil.
            if (_hasMovementCmp && _itemData.WeaponKind == WeaponKind.Gun && weaponController.Owner.Kind == UnitKind2.Hero)
            {
                _movementCmp.ForceKnockback(-_firepoint.right * (_itemData as GunItem).Recoil);
            }

            // An owner with the NoCameraShake status gets no shake.
            if (_hasShake && (!weaponController.Owner.HasStatus(UnitState2.NoCameraShake)))
            {
                _shake.Shake();
            }
        }

        /// <summary>
        /// The event args come from a pool and return to it once every handler has run, so handlers
        /// should not keep them. Raises Ability08 on the owner controller's abilities and
        /// TokenRomeo on its modifiers.
        /// </summary>
        protected virtual void ApplyAbilities(Unit2 unit)
        {
            var data = ObjectPool<UnitEventArgs>.Get().Initialize(unit);
            var component = weaponController.Owner.GetController();

            component.GetComponent<AbilityCmp>().ForEach((item) => { item.RaiseEvent(Abilities2.Ability08, data); });
            component.GetComponent<UnitModifierCmp>().ForEach((item) => { item.RaiseEvent(ModifierTokens.TokenRomeo, data); });

            ObjectPool<UnitEventArgs>.Release(data);
        }

        /// <summary>
        /// Like ApplyAbilities but with Ability09 and TokenSierra; it then enables the ordinal
        /// modifier on the spawned unit itself.
        /// </summary>
        protected virtual void ApplyAbilitiesWithOrdinal(Unit2 unit)
        {
            var data = ObjectPool<UnitEventArgs>.Get().Initialize(unit);
            var component = weaponController.Owner.GetController();

            component.GetComponent<AbilityCmp>().ForEach((item) => { item.RaiseEvent(Abilities2.Ability09, data); });
            component.GetComponent<UnitModifierCmp>().ForEach((item) => { item.RaiseEvent(ModifierTokens.TokenSierra, data); });

            unit.GetSceneComponent<UnitModifierCmp>().EnableOrdinalModifier();

            ObjectPool<UnitEventArgs>.Release(data);
        }

        public Vector2 CalcShootDirection()
        {
            // Spread is in degrees. DriftAngle 5 plus a ScaleStats Scale of 3 rotates the aim by a
            // random angle in [-8, 8]. A total of zero or less gives no spread.
            float intensityMax = _itemData.DriftAngle;

            var bulletMod = weaponController.Owner.FindComponent<ScaleStats>();
            if(bulletMod != null)
            {
                intensityMax += bulletMod.Scale;
            }

            // The spread rotates AimDirection about the z axis; with no spread the result is
            // AimDirection unchanged.
            Vector2 finalDir = AimDirection;
            if (intensityMax > 0)
                finalDir = Quaternion.Euler(0, 0, Random.Range(-intensityMax, intensityMax)) * finalDir;

            return finalDir;
        }

        /// If the target has not selected rotation sampling Aim.Dir
        /// use only the data here.
        public void OnAim(Vector2 dir)
        {
            if (!Rotatable)
                _notRotatableAimDirection = dir;
        }

        /// <summary>
        /// Registered on ModelCmp.AimDirectionChanged in Init.
        /// </summary>
        void OnChangedAim(Vector2 dir)
        {
            _trackedDirection = dir;
        }
    }
}

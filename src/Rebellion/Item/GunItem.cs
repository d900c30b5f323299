/*
 * Gun weapon item that adds a magazine to WeaponItem. Capacity comes from the gun data's per-level
 * Ammo table, and -1 marks a gun with infinite ammo. Current ammo is stored as a float but read
 * through Ammo as an int. A MaxAmmo modifier rescales capacity as a percentage of the base, and a
 * LaserWidth modifier recomputes laser width. AddAmmo and ConsumeAmmo keep ammo within 0 and the
 * maximum and raise their events.
 */
using System;
using UnityEngine;

namespace Rebellion.Item
{
/// <param name="data">武器初始数据</param>
/// <param name="level">武器的初始等级</param>
    public class GunItem : WeaponItem
    {
        /// <summary>
        /// Ammo truncates this value toward zero, so 2.7 reads as 2, while AmmoValue returns the
        /// raw float.
        /// </summary>
        private float _currentAmmo;
        /// <summary>
        /// Set once from the level at construction; MaxAmmo modifiers scale this value, not the
        /// current maximum.
        /// </summary>
        private int _baseMaxAmmo;
        private int _maxAmmo;
        private GunData _gunData;
        private float _recoil;
        public int Ammo
        {
            get
            {
                return (int)_currentAmmo;
            }
            set
            {
                _currentAmmo = value;
            }
        }

        public int MaxAmmo => _maxAmmo;

        public float AmmoValue => _currentAmmo;

        /// <summary>
        /// 枪数据
        /// </summary>
        public GunData GunData => _gunData;

        public float Recoil
        {
            get
            {
                return _recoil;
            }
            set
            {
                _recoil = value;
            }
        }

        public event Action<GunItem> AmmoConsumed;
        public event Action<GunItem> AmmoRefilled;
        public event Action<GunItem> MaxAmmoChanged;
        public event Action<GunItem> AmmoChanged;

        public GunItem(GunData data, int level, ItemQuality quality, int count = 1) : base(data, level, quality, count)
        {
            _gunData = data;
            _recoil = data.GunRecoil;
            // _gunData must be assigned first, because GetMagazineCapacity reads it.
            _baseMaxAmmo = GetMagazineCapacity(level);
            _maxAmmo = _baseMaxAmmo;
            _currentAmmo = _maxAmmo;
        }

        protected override void OnModifierFlagApplied(ItemFlag flag)
        {
            base.OnModifierFlagApplied(flag);
            switch (flag)
            {
                case ItemFlag.LaserWidth:
                    {
                        AmountProperty amountProperty = this.GetProperty<AmountProperty>();
                        if (amountProperty == null)
                        {
                            return;
                        }
                        // Recomputed from BaseAmount; a gun without an AmountProperty is left
                        // unchanged.
                        ComputeModifiedFloat(amountProperty.BaseAmount, flag, out amountProperty.Amount);
                        break;
                    }
                case ItemFlag.MaxAmmo:
                    {
                        // Applying the modifier to 100 gives a percentage. If it yields 150, a
                        // base of 20 becomes floor(20 × 1.5) = 30.
                        ComputeModifiedInt(100, flag, out int newMaxAmmo);
                        newMaxAmmo = Mathf.FloorToInt(_baseMaxAmmo * (newMaxAmmo / 100f));
                        // When capacity grows, a full magazine stays full: going from 20 to 30
                        // with 20 loaded gives 30/30, but with 12 loaded it gives 12/30.
                        if (newMaxAmmo > _maxAmmo)
                        {
                            if (_currentAmmo >= _maxAmmo)
                            {
                                _maxAmmo = newMaxAmmo;
                                _currentAmmo = newMaxAmmo;
                            }
                            _maxAmmo = newMaxAmmo;
                        }
                        else
                        {
                            // When capacity shrinks, loaded ammo is cut down to the new maximum.
                            _maxAmmo = newMaxAmmo;
                            if (_currentAmmo > newMaxAmmo)
                            {
                                _currentAmmo = newMaxAmmo;
                            }
                        }
                        // Raised on every MaxAmmo modifier, even when the value is unchanged.
                        MaxAmmoChanged?.Invoke(this);
                        break;
                    }
            }
        }

        public void AddAmmo(int amount)
        {
            _currentAmmo += amount;
            if (_currentAmmo >= _maxAmmo)
            {
                _currentAmmo = _maxAmmo;
            }
            // Raised even when the magazine was already full.
            AmmoRefilled?.Invoke(this);
        }

        public bool ConsumeAmmo(int amount)
        {
            // Returns false only when the magazine is empty. Any remaining ammo lets the shot
            // through even if it is less than the cost, and the result is clamped to zero.
            if (_currentAmmo <= 0f)
            {
                return false;
            }
            // While the hero controller exists and is active, the cost doubles: always, or only on
            // a 50% roll when doubleHeroReduceAmmoCost is set. A cost of 1 with 3 loaded then
            // leaves 1.
            if (GameController.Instance.HeroController != null && GameController.Instance.HeroController.gameObject.activeInHierarchy)
            {
                if (GameController.Instance.doubleHeroReduceAmmoCost)
                {
                    if (UnityEngine.Random.value <= 0.5f)
                    {
                        amount *= 2;
                    }
                }
                else
                {
                    amount *= 2;
                }
            }
            _currentAmmo -= amount;
            if (_currentAmmo < 0f)
            {
                _currentAmmo = 0f;
            }
            AmmoConsumed?.Invoke(this);
            return true;
        }

        public void ClearAmmoConsumedListeners()
        {
            AmmoConsumed = null;
        }

        /// <summary>
        /// 弹匣是不是满的
        /// </summary>
        public bool IsAmmoFull()
        {
            // Exact float comparison. It holds after AddAmmo, because the clamp assigns the
            // maximum itself.
            if (_currentAmmo == _maxAmmo)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A gun whose data has no Ammo table keeps -1 as its max and never runs dry.
        /// </summary>
        public bool IsInfiniteAmmo()
        {
            return _maxAmmo == -1;
        }

        /// <summary>
        /// The lowest quality a gun keeps through a quality upgrade: UpgradeWeaponQualityUI raises a
        /// gun below it to it with FlushWeapon. Nothing sets it, so it stays white.
        /// </summary>
        public ItemQuality JunkQuality;

        /// <summary>
        /// Sets the gun's quality (an ItemQuality value).
        /// </summary>
        public void FlushWeapon(int quality)
        {
            Quality = (ItemQuality)quality;
        }

        /// <summary>
        /// 获取武弹夹容量
        /// </summary>
        public int GetMagazineCapacity(int level)
        {
            // The level counts from 1. A level below the table length uses index level - 1, and a
            // level at or above the length uses the last entry: with 3 entries, level 2 reads
            // index 1 and level 5 reads index 2. Level 0 gives index -1 and throws.
            if (_gunData.Ammo == null)
            {
                return -1;
            }
            if (level >= _gunData.Ammo.Length)
            {
                level = _gunData.Ammo.Length - 1;
            }
            else
            {
                level--;
            }
            return _gunData.Ammo[level];
        }
    }
}

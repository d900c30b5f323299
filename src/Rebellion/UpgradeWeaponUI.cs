/*
 * Runs a data-bound window that shows a weapon's stats at its current level, previews the gain at
 * the next level, and raises that level once. ShowInfo stores the weapon and pushes its level,
 * icon and per-level stats into bound properties whose setters raise change notifications. Upgrade
 * raises Level while it is below ConfigInt07, recomputes the owner's damage, fires Upgraded once,
 * plays an effect and calls ShowInfo again. After that, _upgraded blocks further upgrades and
 * hides the increase hints. ShowInfo must run before Upgrade, since Upgrade uses the stored
 * weapon.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityWeld.Binding;
using Number = System.Int32;
using Lanlezo.Util;
using Rebellion.AssetBundles;
using Rebellion;
using Rebellion.Item;

namespace Rebellion
{
    [Binding]
    public class UpgradeWeaponUI : NotifyPropertyWindow
    {
        /// 經驗值資訊
        private int        _level;
        /// <summary>
        /// Shows the weapon's numeric Level. Each bound setter here stores its value, then calls
        /// RaisePropertyChanged2 with a name that must match the property for the view to update.
        /// </summary>
        [Binding]
        public int Level
        {
            get { return this._level; }
            set
            { 
                this._level = value;
                this.RaisePropertyChanged2("Level");
            }
        }

        /// <summary>
        /// Invoked after the new icon is stored and notified; skipped when null.
        /// </summary>
        public UnityEvent SetWeaponIconEvent;
        private Sprite _weaponIcon;
        [Binding]
        public Sprite WeaponIcon
        {
            get { return this._weaponIcon; }
            set
            {
                this._weaponIcon = value;
                this.RaisePropertyChanged2("WeaponIcon");
                if (SetWeaponIconEvent != null)
                {
                    SetWeaponIconEvent.Invoke();
                }
            }
        }

        /// 技能家兵器資訊
        private int _damage;
        [Binding]
        public int Damage
        {
            get { return this._damage; }
            set
            {
                this._damage = value;
                this.RaisePropertyChanged2("Damage");
            }
        }
        /// <summary>
        /// Text such as "+4"; written only when the gain is positive, so it may hold an old value
        /// while hidden.
        /// </summary>
        private string _damageUp;
        [Binding]
        public string DamageUp
        {
            get { return this._damageUp; }
            set
            {
                this._damageUp = value;
                this.RaisePropertyChanged2("DamageUp");
            }
        }
        /// <summary>
        /// False when an upgrade has already happened or when the next-level gain is not positive.
        /// </summary>
        private bool _activeDamageUp;
        [Binding]
        public bool ActiveDamageUp
        {
            get { return this._activeDamageUp; }
            set
            {
                this._activeDamageUp = value;
                this.RaisePropertyChanged2("ActiveDamageUp");
            }
        }

        private int _ammo;
        [Binding]
        public int Ammo
        {
            get { return this._ammo; }
            set
            {
                this._ammo = value;
                this.RaisePropertyChanged2("Ammo");
            }
        }
        /// <summary>
        /// ShowInfo sets this true only for gun data.
        /// </summary>
        private bool _activeAmmo;
        [Binding]
        public bool ActiveAmmo
        {
            get { return this._activeAmmo; }
            set
            {
                this._activeAmmo = value;
                this.RaisePropertyChanged2("ActiveAmmo");
            }
        }
        private string _ammoUp;
        [Binding]
        public string AmmoUp
        {
            get { return this._ammoUp; }
            set
            {
                this._ammoUp = value;
                this.RaisePropertyChanged2("AmmoUp");
            }
        }
        private bool _activeAmmoUp;
        [Binding]
        public bool ActiveAmmoUp
        {
            get { return this._activeAmmoUp; }
            set
            {
                this._activeAmmoUp = value;
                this.RaisePropertyChanged2("ActiveAmmoUp");
            }
        }

        /// <summary>
        /// Taken from AttackInterval for gun and sword data alike; its increase hint is always
        /// switched off.
        /// </summary>
        private float _interval;
        [Binding]
        public float Interval
        {
            get { return this._interval; }
            set
            {
                this._interval = value;
                this.RaisePropertyChanged2("Interval");
            }
        }
        private string _intervalUp;
        [Binding]
        public string IntervalUp
        {
            get { return this._intervalUp; }
            set
            {
                this._intervalUp = value;
                this.RaisePropertyChanged2("IntervalUp");
            }
        }
        private bool _activeIntervalUp;
        [Binding]
        public bool ActiveIntervalUp
        {
            get { return this._activeIntervalUp; }
            set
            {
                this._activeIntervalUp = value;
                this.RaisePropertyChanged2("ActiveIntervalUp");
            }
        }

        /// <summary>
        /// Set from the gun's DriftAngle. Non-gun weapons keep the previous value with
        /// ActiveAccurate false.
        /// </summary>
        private float _accurate;
        [Binding]
        public float Accurate
        {
            get { return this._accurate; }
            set
            {
                this._accurate = value;
                this.RaisePropertyChanged2("Accurate");
            }
        }
        private bool _activeAccurate;
        [Binding]
        public bool ActiveAccurate
        {
            get { return this._activeAccurate; }
            set
            {
                this._activeAccurate = value;
                this.RaisePropertyChanged2("ActiveAccurate");
            }
        }
        private string _accurateUp;
        [Binding]
        public string AccurateUp
        {
            get { return this._accurateUp; }
            set
            {
                this._accurateUp = value;
                this.RaisePropertyChanged2("AccurateUp");
            }
        }
        private bool _activeAccurateUp;
        [Binding]
        public bool ActiveAccurateUp
        {
            get { return this._activeAccurateUp; }
            set
            {
                this._activeAccurateUp = value;
                this.RaisePropertyChanged2("ActiveAccurateUp");
            }
        }
        /// <summary>
        /// Cleared after its first call, so subscribers run once per window.
        /// </summary>
        public event Action Upgraded;
        /// <summary>
        /// Set by ShowInfo; Upgrade raises its Level and then displays it again.
        /// </summary>
        private WeaponItem _weapon;

        /// <summary>
        /// World position where Upgrade places the upgrade effect.
        /// </summary>
        public Transform LevelTransform;
        /// <summary>
        /// True after a successful Upgrade. It stops further upgrades and makes ShowInfo hide the
        /// gain hints.
        /// </summary>
        private bool _upgraded = false;

        void Awake()
        {
            var icon = this.transform.Find("Image");
        }

        /// <summary>
        /// 顯示目前裝著武器資訊
        /// </summary>
        public void ShowInfo(Rebellion.Item.WeaponItem weapon)
        {
            this._weapon = weapon;
            // Level works as a 1-based index into the stat arrays: level n reads element n - 1 and
            // previews element n.
            this.Level = weapon.Level;
            this.WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(weapon.WeaponData.Texture);

            this.Damage = (int)weapon.WeaponData.Damage[weapon.Level - 1];
            ///技能等級提昇
            if (!_upgraded)
            {
                // Example: with Damage {10, 14, 20} at level 1, Damage shows 10 and the hint reads
                // 14 - 10 = "+4". A zero or negative gain hides the hint.
                int d_up = (int)weapon.WeaponData.Damage[weapon.Level] - this.Damage;
                if (d_up > 0)
                {
                    this.DamageUp = "+" + d_up;
                    this.ActiveDamageUp = true;
                }
                else
                {
                    this.ActiveDamageUp = false;
                }
            }
            else
            {
                this.ActiveDamageUp = false;
            }

            // Gun data fills ammo and accuracy. Any other weapon data is read as SwordData, and
            // those rows are switched off.
            var gun_data = weapon.WeaponData as GunData;
            if (gun_data != null)
            {
                this.Ammo = (int)gun_data.Ammo[weapon.Level - 1];
                this.ActiveAmmo = true;
                ///技能等級提昇
                if (!_upgraded)
                {
                    // Same next-level difference as damage, applied to the gun's Ammo array.
                    int a_up = (int)gun_data.Ammo[weapon.Level] - this.Ammo;
                    if (a_up > 0)
                    {
                        this.AmmoUp = "+" + a_up;
                        this.ActiveAmmoUp = true;
                    }
                    else
                    {
                        this.ActiveAmmoUp = false;
                    }
                }
                else
                {
                    this.ActiveAmmoUp = false;
                }

                // Interval and accuracy show only current values; their gain hints are always off.
                this.Interval = gun_data.AttackInterval;
                this.ActiveIntervalUp = false;

                this.Accurate = gun_data.DriftAngle;
                this.ActiveAccurate = true;
                this.ActiveAccurateUp = false;
            }
            else
            {
                var sword_data = weapon.WeaponData as SwordData;
                this.ActiveAmmo = false;
                this.ActiveAmmoUp = false;

                this.Interval = sword_data.AttackInterval;
                this.ActiveIntervalUp = false;

                this.ActiveAccurate = false;
                this.ActiveAccurateUp = false;
            }
        }

        public void Upgrade()
        {
            // Only one upgrade per window; later calls do nothing.
            if (_upgraded)
            {
                return;
            }
            // Weapons at ConfigInt07 or above are left unchanged, and no event or effect fires.
            if (_weapon.Level < GameConfig.ConfigInt07)
            {
                // Level is raised before the owner's damage stat is recomputed, so the recompute
                // sees the new level.
                _weapon.Level++;

                _weapon.Owner.GetController().UpdateProperty(StatType.Damage);   // 目前角色屬性如果有武器傷害buff生效要更新
                if (Upgraded != null)
                {
                    // Called once and then cleared, so a listener such as the table controller
                    // marks itself upgraded only once.
                    Upgraded();
                    Upgraded = null;
                }

                // Set before ShowInfo so the refreshed view hides the gain hints.
                this._upgraded = true;

                // The pooled effect is parented without keeping its world position, then moved
                // onto LevelTransform.
                var effectObj = AssetBundleManager.GetRecycledGameObject("ui/UpgradeWeaponEffect", true);
                effectObj.transform.SetParent(this.transform, false);
                effectObj.transform.position = LevelTransform.position;

                // Re-reads the weapon so the window shows the raised level and its stats.
                this.ShowInfo(_weapon);
            }
        }
    }
}

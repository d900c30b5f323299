/*
 * Drives a data-bound upgrade window that previews a weapon's stats and, for a gold price, adds a
 * slot to that weapon. ShowInfo stores the weapon and copies its quality, icon and per-level stats
 * into bound properties. Each of those setters raises a change notification so the view refreshes.
 * SetUint must supply the hero and ShowInfo the weapon before Upgrade runs, because Upgrade reads
 * both. Upgrade succeeds at most once per window: it charges gold, changes the weapon, fires
 * Upgraded once and calls ShowInfo again, which then hides the increase hints because _upgraded is
 * set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityWeld.Binding;
using Number = System.Int32;
using UnityEngine.UI;
using Lanlezo.Util;
using Rebellion.AssetBundles;
using Rebellion;
using Rebellion.Item;

namespace Rebellion
{
    [Binding]
    public class UpgradeWeaponQualityUI : NotifyPropertyWindow
    {
        /// <summary>
        /// Backing field for Level, which shows the weapon's Quality. Every bound property here
        /// follows the same pattern: store the value, then call RaisePropertyChanged2 with a string
        /// that must match the property name, or the bound view will not refresh.
        /// </summary>
        private ItemQuality _level;
        [Binding]
        public ItemQuality Level
        {
            get { return this._level; }
            set
            { 
                this._level = value;
                this.RaisePropertyChanged2("Level");
            }
        }

        /// <summary>
        /// Invoked after the new icon has been stored and notified, so listeners see the new
        /// sprite; it is skipped when null.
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
        /// Text such as "+6" shown beside Damage. ShowInfo writes it only when the gain is
        /// positive, so it can keep an old value while ActiveDamageUp is false.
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
        /// ShowInfo sets this true only for gun data and false for any other weapon data.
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
        /// Filled from AttackInterval for both gun and sword data; ShowInfo never turns its
        /// increase hint on.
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
        /// Filled from the gun's DriftAngle. For non-gun weapons ShowInfo keeps the previous value
        /// and only clears ActiveAccurate.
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
        /// Raised by a successful Upgrade and then cleared, so its subscribers run once per window
        /// instance.
        /// </summary>
        public event Action Upgraded;
        /// <summary>
        /// Set by ShowInfo and required by Upgrade, which modifies it and then shows it again.
        /// </summary>
        private WeaponItem _weapon;

        /// <summary>
        /// World position where Upgrade places the upgrade effect.
        /// </summary>
        public Transform LevelTransform;
        /// <summary>
        /// Latches true after a successful Upgrade. It blocks further upgrades and hides the
        /// increase hints on later ShowInfo calls.
        /// </summary>
        private bool _upgraded = false;

        /// <summary>
        /// Hero given to SetUint; Upgrade reads its HeroWeaponCmp and GoldCmp.
        /// </summary>
        private UnitController _currentHero;
        /// <summary>
        /// Child label named "Text" that Upgrade fills when gold is short.
        /// </summary>
        private Text _errMsgText;

        /// <summary>
        /// Resolves the error label by child name once at startup, so that child must exist before
        /// Upgrade can report a shortfall.
        /// </summary>
        void Awake()
        {
            var icon = this.transform.Find("Image");

            var errMsg = this.transform.Find("Text");
            this._errMsgText = errMsg.gameObject.GetComponent<Text>();
        }

        /// <summary>
        /// Must run before Upgrade, which dereferences the stored hero without a check.
        /// </summary>
        public void SetUint(UnitController player)
        {
            this._currentHero = player;
        }

        /// <summary>
        /// 顯示目前裝著武器資訊
        /// </summary>
        public void ShowInfo(Rebellion.Item.WeaponItem weapon)
        {
            this._weapon = weapon;
            this.Level = weapon.Quality;
            this.WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(weapon.WeaponData.Texture);

            // Stat arrays are indexed by level minus one, so a level-1 weapon reads element 0.
            this.Damage = (int)weapon.WeaponData.Damage[weapon.Level - 1];
            ///技能等級提昇
            if (!_upgraded && weapon.Level < GameConfig.ConfigInt07)
            {
                
                // The preview is the next level's entry minus the current one. It appears only
                // when no upgrade has happened yet and Level is below ConfigInt07. Example: with
                // Damage {10, 14, 20} at level 2, Damage shows 14 and the hint reads 20 - 14 =
                // "+6". A zero or negative difference hides the hint.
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

            // Gun data fills the ammo and accuracy rows. Any other weapon data is read as
            // SwordData, and those rows are switched off.
            var gun_data = weapon.WeaponData as GunData;
            if (gun_data != null)
            {
                this.Ammo = (int)gun_data.Ammo[weapon.Level - 1];
                this.ActiveAmmo = true;
                ///技能等級提昇
                if (!_upgraded && weapon.Level < GameConfig.ConfigInt07)
                {
                    // Same next-level difference as damage. For example, Ammo {30, 30} at level 1
                    // gives 0 and hides the hint.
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

                // Interval and accuracy never show a gain; only their current values are
                // displayed.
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
            // Only one upgrade per window; later calls return without charging.
            if (_upgraded)
            {
                return;
            }

            // 最大等級(3)已超過限制
            if (_weapon.SlotCount >= 3)
            {
                return;
            }

            // 升級武器
            var player = _currentHero.GetComponent<HeroWeaponCmp>();
            // GoldCmp is taken from the same GameObject as HeroWeaponCmp.
            var m = player.GetComponent<GoldCmp>();
            // The price depends on the current chapter and region in MapSystem.Instance2.
            var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);

            var buff_id = 3;

            // The price is looked up for white quality with buff id 3, whatever the weapon's own
            // quality.
            var gold = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, buff_id);
            if (m.CurrentGold() < gold)
            {
                // On a shortfall the label shows the translated message followed by the price in
                // red rich text, and nothing is charged or changed.
                _errMsgText.text = LocalizationManager.Translate("gold_not_enough") + $"<color='#ff0000'>{gold}</color>";
                return;
            }
            // Gold is taken before the weapon changes, and nothing later in the method gives it
            // back.
            m.ConsumeGold(gold);
            _weapon.SlotCount++;
            // Guns whose Quality is below JunkQuality get FlushWeapon with JunkQuality cast to
            // int. Guns already at or above it, and all non-gun weapons, skip this step.
            if (_weapon is GunItem changeWeapon2)
            {
                if (changeWeapon2.Quality < changeWeapon2.JunkQuality)
                {
                    var qual = changeWeapon2.JunkQuality;
                    changeWeapon2.FlushWeapon((int)qual);
                }
            }

            // The random slot is added after the slot count and any flush. The owner's damage stat
            // is then recomputed so active buffs use the changed weapon.
            _weapon.AddRandomSlot();
            _weapon.Owner.GetController().UpdateProperty(StatType.Damage);   // 目前角色屬性如果有武器傷害buff生效要更新

            if (Upgraded != null)
            {
                // Subscribers are called and then dropped, so each listener hears this upgrade
                // exactly once.
                Upgraded();
                Upgraded = null;
            }

            // Lets listeners on HeroWeaponCmp react to the changed weapon.
            player.RaiseOnChangeWeaponEvent(_weapon);

            // Set before ShowInfo so the refreshed view hides the increase hints.
            this._upgraded = true;

            // The effect comes from a recycled pool. It is parented without keeping its world
            // position, then moved onto LevelTransform.
            var effectObj = AssetBundleManager.GetRecycledGameObject("ui/UpgradeWeaponEffect", true);
            effectObj.transform.SetParent(this.transform, false);
            effectObj.transform.position = LevelTransform.position;

            // Re-reads the modified weapon so the window shows its new quality and stats.
            this.ShowInfo(_weapon);

            return;
        }

        /// <summary>
        /// Releases the hero reference when the window is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _currentHero = null;            
        }
    }
}

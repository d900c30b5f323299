/*
 * Shows a weapon's stats for a hero and lets the player pay gold to swap it for a random weapon of
 * the same category. ShowInfo fills the bound properties from a WeaponItem and remembers it as the
 * current item. SetUint stores the unit and writes the price tip. Upgrade then charges the unit,
 * replaces its slot-0 weapon and drops that weapon's random abilities in the room. ShowInfo and
 * SetUint must both run before Upgrade, because Upgrade reads m_Unit and the candidate search
 * reads m_CurrentItem; both price lookups use the same arguments, so the tip matches the charge.
 */
using KVLib;

using Rebellion.AssetBundles;
using Rebellion.Item;

using System;
using System.Globalization;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    /// <summary>
    /// Represents a UI for replace weapon
    /// </summary>
    [Binding]
    public class RepleceWeapon2UI : NotifyPropertyWindow
    {

        /// <summary>
        /// Invoked after every WeaponIcon assignment, once the property change has been raised, so
        /// listeners see the new sprite.
        /// </summary>
        public UnityEvent SetWeaponIconEvent;
        public Transform LevelTransform;

        /// <summary>
        /// Hero whose weapon is replaced; set by SetUint, read by Upgrade, cleared in OnDestroy.
        /// </summary>
        UnitController m_Unit;

        #region binding props

        /// <summary>
        /// Each bound property below raises its change notification on every set, with no equality
        /// check, so assigning the same value again still refreshes the bound view.
        /// </summary>
        [Binding]
        public int Level
        {
            get { return m_Level; }
            set
            {
                m_Level = value;
                RaisePropertyChanged2("Level");
            }
        }
        /// <summary>
        /// Weapon level as shown; ShowInfo treats it as 1-based when indexing stat arrays.
        /// </summary>
        int m_Level = 0;

        /// <summary>
        /// m_GunIcon
        /// </summary>
        [Binding]
        public Sprite WeaponIcon
        {
            get { return m_WeaponIcon; }
            set
            {
                m_WeaponIcon = value;
                RaisePropertyChanged2("WeaponIcon");
                if (null != SetWeaponIconEvent)
                {
                    SetWeaponIconEvent.Invoke();
                }                
            }
        }
        Sprite m_WeaponIcon;

        /// <summary>
        /// Damage text for UI
        /// </summary>
        [Binding]
        public int Damage
        {
            get { return m_Damage; }
            set
            {
                m_Damage = value;
                RaisePropertyChanged2("Damage");
            }
        }
        int m_Damage = 0;

        /// <summary>
        /// damage-up text
        /// </summary>
        [Binding]
        public string DamageUp
        {
            get { return m_DamageUp; }
            set
            {
                m_DamageUp = value;
                RaisePropertyChanged2("DamageUp");
            }
        }
        string m_DamageUp;

        /// <summary>
        /// Damage-up
        /// </summary>
        [Binding]
        public bool ActiveDamageUp
        {
            get { return m_ActiveDamageUp; }
            set
            {
                m_ActiveDamageUp = value;
                RaisePropertyChanged2("ActiveDamageUp");
            }
        }
        bool m_ActiveDamageUp = false;

        /// <summary>
        /// Ammo text for UI
        /// </summary>
        [Binding]
        public int Ammo
        {
            get { return m_Ammo; }
            set
            {
                m_Ammo = value;
                RaisePropertyChanged2("Ammo");
            }
        }
        int m_Ammo = 0;

        /// <summary>
        /// Ammo display element active
        /// </summary>
        [Binding]
        public bool ActiveAmmo
        {
            get { return m_ActiveAmmo; }
            set
            {
                m_ActiveAmmo = value;
                RaisePropertyChanged2("ActiveAmmo");
            }
        }
        bool m_ActiveAmmo = false;

        /// <summary>
        /// Ammo-up text
        /// </summary>
        [Binding]
        public string AmmoUp
        {
            get { return m_AmmoUp; }
            set
            {
                m_AmmoUp = value;
                RaisePropertyChanged2("AmmoUp");
            }
        }
        string m_AmmoUp;

        /// <summary>
        /// Ammo-up
        /// </summary>
        [Binding]
        public bool ActiveAmmoUp
        {
            get { return m_ActiveAmmoUp; }
            set
            {
                m_ActiveAmmoUp = value;
                RaisePropertyChanged2("ActiveAmmoUp");
            }
        }
        bool m_ActiveAmmoUp = false;

        /// <summary>
        /// Interval text for UI
        /// </summary>
        [Binding]
        public float Interval
        {
            get { return m_Interval; }
            set
            {
                m_Interval = value;
                RaisePropertyChanged2("Interval");
            }
        }
        float m_Interval = 0f;

        /// <summary>
        /// Interval-up text
        /// </summary>
        [Binding]
        public string IntervalUp
        {
            get { return m_IntervalUp; }
            set
            {
                m_IntervalUp = value;
                RaisePropertyChanged2("IntervalUp");
            }
        }
        string m_IntervalUp;

        /// <summary>
        /// Interval-up
        /// </summary>
        [Binding]
        public bool ActiveIntervalUp
        {
            get { return m_ActiveIntervalUp; }
            set
            {
                m_ActiveIntervalUp = value;
                RaisePropertyChanged2("ActiveIntervalUp");
            }
        }
        bool m_ActiveIntervalUp = false;

        /// <summary>
        /// Accurate text for UI
        /// </summary>
        [Binding]
        public float Accurate
        {
            get { return m_Accurate; }
            set
            {
                m_Accurate = value;
                RaisePropertyChanged2("Accurate");
            }
        }
        float m_Accurate = default(float);

        /// <summary>
        /// Accurate text for UI
        /// </summary>
        [Binding]
        public bool ActiveAccurate
        {
            get { return m_ActiveAccurate; }
            set
            {
                m_ActiveAccurate = value;
                RaisePropertyChanged2("ActiveAccurate");
            }
        }
        bool m_ActiveAccurate = false;

        /// <summary>
        /// accurate-down text
        /// </summary>
        [Binding]
        public string AccurateUp
        {
            get { return m_AccurateUp; }
            set
            {
                m_AccurateUp = value;
                RaisePropertyChanged2("AccurateUp");
            }
        }
        string m_AccurateUp;

        /// <summary>
        /// accurate-down
        /// </summary>
        [Binding]
        public bool ActiveAccurateUp
        {
            get { return m_ActiveAccurateUp; }
            set
            {
                m_ActiveAccurateUp = value;
                RaisePropertyChanged2("ActiveAccurateUp");
            }
        }
        bool m_ActiveAccurateUp = false;

        #endregion

        /// <summary>
        /// Stores reference to callback that should be invoked on button OK pressed 
        /// </summary>
        public event Action UpgradeFinished;

        /// <summary>
        /// Weapon last passed to ShowInfo; the random search excludes its Id and copies its level,
        /// quality and slot count.
        /// </summary>
        WeaponItem m_CurrentItem;

        /// <summary>
        /// When true, ShowInfo hides the damage and ammo increase labels instead of comparing with
        /// the next level's values.
        /// </summary>
        bool m_HideUpgradeInfo;

        Text m_TipText;

        GameObject m_OkButton;


        /// <summary>
        /// Looks up the child named "Text" for tip messages and the child "OK" for the confirm
        /// button; if either child is missing, accessing gameObject on the null result throws.
        /// SetUint and Upgrade write to these.
        /// </summary>
        void Awake()
        {
            var weaponIconTransform = transform.Find("Image");
            m_TipText = transform.Find("Text").gameObject.GetComponent<Text>();
            m_OkButton = transform.Find("OK").gameObject;
        }


        // Display weapon info
		public void ShowInfo(WeaponItem item)
        {
            m_CurrentItem = item;

            Level = item.Level;
            // Sprite is loaded through the asset bundle manager by the weapon data's texture name;
            // the setter also fires SetWeaponIconEvent.
            WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(item.WeaponData.Texture);

            // Stat arrays are indexed by Level - 1, so level 1 reads entry 0.
            Damage = item.WeaponData.Damage[item.Level - 1];
            // The next-level entry at index Level is read only while Level is below
            // GameConfig.ConfigInt07 and upgrade info is not hidden. Example: Damage {10, 14, 20}
            // at level 2 gives Damage 14 and next 20, so DamageUp becomes "+6"; a zero or negative
            // difference hides the label.
            if (!m_HideUpgradeInfo && item.Level < GameConfig.ConfigInt07)
            {
                var damageUp = item.WeaponData.Damage[item.Level] - Damage;
                if (damageUp > 0)
                {
                    DamageUp = "+" + damageUp;
                    ActiveDamageUp = true;
                }
                else
                {
                    ActiveDamageUp = false;
                }
            }
            else
            {
                ActiveDamageUp = false;
            }

            // Guns show ammo, the ammo increase and the drift angle as accuracy; the interval and
            // accuracy increase labels are always hidden here.
            var gunData = item.WeaponData as GunData;
            if (gunData != null)
            {
                Ammo = gunData.Ammo[item.Level - 1];
                ActiveAmmo = true;
                if (!m_HideUpgradeInfo && item.Level < GameConfig.ConfigInt07)
                {
                    int ammoUp = gunData.Ammo[item.Level] - Ammo;
                    if (ammoUp > 0)
                    {
                        AmmoUp = "+" + ammoUp;
                        ActiveAmmoUp = true;
                    }
                    else
                    {
                        ActiveAmmoUp = false;
                    }
                }
                else
                {
                    ActiveAmmoUp = false;
                }

                Interval = gunData.AttackInterval;
                ActiveIntervalUp = false;

                Accurate = gunData.DriftAngle;
                ActiveAccurate = true;
                ActiveAccurateUp = false;
            }
            else
            {
                // Any weapon that is not GunData is read as SwordData: ammo and accuracy rows are
                // hidden and only the attack interval is shown. Accurate keeps its previous value
                // but stays hidden.
                var swordData = item.WeaponData as SwordData;
                ActiveAmmo = false;
                ActiveAmmoUp = false;

                Interval = swordData.AttackInterval;
                ActiveIntervalUp = false;

                ActiveAccurate = false;
                ActiveAccurateUp = false;
            }
        }

        
		/// <summary>
		/// Stores the unit for Upgrade and writes the localized tip with the price filled in by
		/// string.Format. The price uses the current chapter and region, white quality and the
		/// value 2, the same arguments Upgrade charges with.
		/// </summary>
		public void SetUint(UnitController unit)
        {
            m_Unit = unit;
            m_Unit.GetComponent<HeroWeaponCmp>();
            var chapterInfo = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);

            
			var price = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapterInfo, ItemQuality.white, 2);

            
			var tip = LocalizationManager.Translate("change_gun_tip1"); 
            tip = string.Format(tip, price);
            m_TipText.text = tip;
        }


        public void Upgrade()
        {
            // The slot 0 weapon is the one being replaced; its random abilities are captured
            // before the exchange so they can be dropped afterwards.
            var lastWeaponCmp = m_Unit.GetComponent<HeroWeaponCmp>();
            var lastItem = lastWeaponCmp.GetWeapon(0);
            var heroGolds = lastWeaponCmp.GetComponent<GoldCmp>();
            var chapterInfo = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
            var needGolds = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapterInfo, ItemQuality.white, 2); ;
            // With too little gold the tip shows the required amount in red and the method returns
            // early, so UpgradeFinished does not fire and the OK button stays visible.
            if (heroGolds.CurrentGold() < needGolds)
            {
                m_TipText.text = LocalizationManager.Translate("gold_not_enough") + "<color='#ff0000'>" + needGolds + "</color>";
                return;
            }

            
			var abilities = lastItem.RandomAbilityDatas;
            bool hasDroppedAbility = false;

            
			// Null after 100 unsuccessful draws; then no gold is spent and no weapon changes, but
			// the code below still fires UpgradeFinished and hides the OK button.
			var changeGun = CreateRandomWeapon(lastWeaponCmp);
            if (null != changeGun)
            {
                // Refreshes the panel with the new weapon, which also makes it m_CurrentItem.
                ShowInfo(changeGun);

                
				if (null != abilities)
                {
                    // Every ability drops from the current room's center; ability i moves toward
                    // offset i, so up to three abilities spread left, middle and right.
                    var dropPos = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
                    Vector3[] dropPositions = new[]
                    {
                        new Vector3(-2.7f, 6, -10),
                        new Vector3(-0, 6, -10),
                        new Vector3(2.7f, 6, -10)
                    };
                    for (int i = 0; i < abilities.Length; i++)
                    {
                        if (null != abilities[i])
                        {
                            hasDroppedAbility = true;
                            var key = abilities[i].Key;
                            // Abilities are dropped by the table id looked up from their key, not
                            // as the KeyValue itself.
                            var tableId = ConfigManager.Instance.GetRandomItemAbilityId(key);
                            var pos = dropPositions[i];

                            
							var dropManager = MapSystem.Instance2.DropItemManager;
                            dropManager.DropAbility(dropPos, tableId, pos, false);
                        }
                    }
                }

                // Gold is taken after the exchange, using the price checked above.
                lastWeaponCmp.ExchangeCurrentWeapon(changeGun);
                heroGolds.ConsumeGold(needGolds);

                if (hasDroppedAbility)
                {
                    m_TipText.text = LocalizationManager.Translate("change_gun_finish_tip2");
                }
                else
                {
                    m_TipText.text = LocalizationManager.Translate("change_gun_finish_tip1");
                }

                CloseWindow();
            }

            
			// Fires at most once per subscription: the handler list is cleared after invoking, so
			// callers must subscribe again for the next swap.
			if (null != UpgradeFinished)
            {
                UpgradeFinished();
                UpgradeFinished = null;
            }

            m_OkButton.SetActive(false);
        }


        /// <summary>
        /// Draws random weapon ids up to 100 times and accepts the first whose Id differs from the
        /// current item's, passes CanUseWeapon and shares the current item's Category. The weapon
        /// component builds it with the current level, quality and slot count, so a swap never
        /// changes those. Returns null when no draw qualifies.
        /// </summary>
        private WeaponItem CreateRandomWeapon(HeroWeaponCmp weaponCmp)
        {
            for (int i = 0; i < 100; i++)
            {
                
				var weaponData = ConfigManager.Instance.GetWeaponData(Singleton<NpcChoicePool>.Instance.GetRandomWeaponId());
                if (weaponData.Id != m_CurrentItem.Id && CanUseWeapon(weaponData))
                {
                    if (weaponData.Category == m_CurrentItem.WeaponData.Category)
                    {
                        int level = m_CurrentItem.Level;
                        ItemQuality quality = m_CurrentItem.Quality;
                        int slot = m_CurrentItem.SlotCount;
                        var resultGun = weaponCmp.CreateWeapon(weaponData, level, quality, slot);
                        return resultGun;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Is it possible this weapon?
        /// </summary>
        bool CanUseWeapon(WeaponData weaponData)
        {
            // A weapon with no listed abilities is always allowed.
            if (null == weaponData.Abilities)
            {
                return true;
            }

            for(int i = 0; i < weaponData.Abilities.Length; i++)
            {
                var name = weaponData.Abilities[i];
                // Each ability name is looked up in the "Item/rand_abilities" table; names not
                // found there don't block the weapon.
                var item = ConfigManager.Instance.GetAbility("Item/rand_abilities", name);
                if (null != item)
                {
                    var excludeWeapons = item["ExcludeWeapons"];
                    if (null != excludeWeapons)
                    {
                        // ExcludeWeapons holds space-separated category numbers. Example: "3 5"
                        // with current category 5 rejects the weapon; tokens that fail to parse
                        // are skipped.
                        var arr = excludeWeapons.Value.Split(' ');
                        foreach (var weaponStr in arr)
                        {
                            if (int.TryParse(weaponStr, NumberStyles.Number, null, out int weaponValue))
                            {
                                if (weaponValue == m_CurrentItem.WeaponData.Category)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Drops the unit reference when the window is destroyed.
        /// </summary>
        void OnDestroy()
        {
            m_Unit = null;
        }
    }
}

/*
 * Drives the weapon slot view through UnityWeld data binding. Assigning Weapon is the entry point:
 * it moves event subscriptions from the old item to the new one, shows or hides the slot, and
 * fills the bindable icon, ammo, ability and colour properties. Later ammo and ability events
 * re-run the same refresh methods, so the view keeps following the bound item. Each bindable
 * setter raises PropertyChanged only when the value really changes, so repeated refreshes with the
 * same numbers cause no rebinds.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityWeld.Binding;
using KVLib;

namespace Rebellion
{
    [Binding]
    public sealed class WeaponUI : MonoBehaviour, INotifyPropertyChanged
    {
        [Binding]
        public bool  IsEquip
        {
            get{ return bisEquip; }
            set
            {
                // The equality guard keeps a refresh with an unchanged state from raising a
                // notification.
                if(value == bisEquip)
                    return;
                bisEquip = value;
                this.NotifyPropertyChanged("IsEquip");
            }
        }
		
		
        private bool bisEquip;
        [Binding]
        public Sprite WeaponIcon
        {
            get{ return sprWeaponIcon; }
            set
            {
                if(sprWeaponIcon == value)
                    return;
                sprWeaponIcon = value;
                this.NotifyPropertyChanged("WeaponIcon");
            }
        }
		
		
        private Sprite sprWeaponIcon;
		
		
        [Binding]
        public float BulletPercent
        {
            get
            {
                return fBulletPercent;

            }
            set
            {
                // Float equality here means any tiny change in the ratio counts as a change and is
                // pushed to the view.
                if(fBulletPercent != value)
                {
                    fBulletPercent = value;
                    this.NotifyPropertyChanged("BulletPercent");
                }
            }
        }
		
		
		
		
        private float		fBulletPercent;
        [Binding]
        public string Bullet_Ammo
        {
            get{ return strBullet_Ammo; }
            set
            {
                if(value == strBullet_Ammo)
                    return;
                strBullet_Ammo = value;
                this.NotifyPropertyChanged("Bullet_Ammo");
            }
        }
		
		
        /// <summary>
        /// Holds the "current/max" text, or "-/-" when no count applies.
        /// </summary>
        private string strBullet_Ammo;

        [Binding]
        public int MaxAmmoCount
        {
            get{ return intMaxAmmoCount; }
            set
            {
                if(intMaxAmmoCount == value)
                    return;
                intMaxAmmoCount = value;
                this.NotifyPropertyChanged("MaxAmmoCount");
            }
        }
        /// <summary>
        /// Stores -1 for swords and for guns whose MaxAmmo is -1, so bound views can test for that
        /// value.
        /// </summary>
        int intMaxAmmoCount;

        [Binding]
        public Sprite AmmoCountBg
        {
            get{ return spr_AmmoCountBg; }
            set
            {
                if(value == spr_AmmoCountBg)
                    return;
                spr_AmmoCountBg = value;
                this.NotifyPropertyChanged("AmmoCountBg");
            }
        }


        private Sprite spr_AmmoCountBg;



        /// <summary>
        /// Ability icon slots, matched by index to the bound weapon's RandomAbilityDatas entries.
        /// </summary>
        public UnityEngine.UI.Image[] icons;

        /// <summary>
        /// Background colours indexed by the weapon's Quality value.
        /// </summary>
        public Color[] colors;
		
		
        [Binding]
        public Color BgColor
        {
            get { return _bgColor; }
            set
            {
                if(value == _bgColor)
                    return;
                _bgColor = value;
                this.NotifyPropertyChanged("BgColor");
            }
        }

        Color _bgColor;

        [Binding]
        public Color BbgColor
        {
            get { return _bbgColor; }
            set
            {
                if(value == _bbgColor)
                    return;
                _bbgColor = value;
                this.NotifyPropertyChanged("BbgColor");
            }
        }
        Color _bbgColor;

        /// <summary>
        /// Reports the state flipped by SwitchGetOre. It is read-only, so that method is the only
        /// way to change it.
        /// </summary>
        public bool IsGettingOre
        {
            get
            {
                return _isGetOreWeapon;
            }
        }
        bool _isGetOreWeapon;

        [Binding]
        public Item.WeaponItem Weapon
        {
            set
            {
                // Removes the handlers from the outgoing gun before the field changes. Without
                // this, a reused slot would keep getting events from weapons it no longer shows
                // and would refresh twice.
                if (_data != null && _data.WeaponKind == Item.WeaponKind.Gun)
                {
                    var weaponData = _data as Item.GunItem;
                    weaponData.AmmoConsumed -= Onhpaction;
                    weaponData.AmmoRefilled -= OnBulletAdd;
                    weaponData.AmmoChanged -= Onhpaction;
                    weaponData.MaxAmmoChanged -= Onhpaction;
                }
				
                // The ability handler is removed from the hero before it is added again below.
                // Repeated assignments therefore leave at most one subscription from this slot.
                if(GameController.Instance != null && GameController.Instance.HeroEntity != null)
                    GameController.Instance.HeroEntity.GetComponent<HeroWeaponCmp>().AddAbilityEvent -= OnAbilityChange;
				
                _data = value;
                // A null weapon hides the slot and resets the background to white; the ammo and
                // ability fields keep their last values.
                if (_data == null)
                {
                    gameObject.SetActive(false);
                    BgColor = Color.white;
                }
                else
                {
                    gameObject.SetActive(true);
                    var heroWeapon = GameController.Instance.HeroEntity.GetComponent<HeroWeaponCmp>();
                    IsEquip = true;
                    // Alpha is forced back to 1 so that a slot faded by other code shows fully
                    // once it holds a weapon.
                    this.GetComponent<CanvasGroup>().alpha = 1;
                    WeaponIcon = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(_data.WeaponData.Texture);

                    GetComponentInChildren<WeaponImageResize>().Resize();

                    // Fills the ammo fields before any event fires, so the slot is correct
                    // straight away.
                    Onhpaction(_data);
                    if (_data.WeaponKind == Item.WeaponKind.Gun)
                    {
                        var weaponData = _data as Item.GunItem;
						
                        weaponData.AmmoConsumed += Onhpaction;
                        weaponData.AmmoRefilled += OnBulletAdd;
                        weaponData.AmmoChanged += Onhpaction;
                        weaponData.MaxAmmoChanged += Onhpaction;
						
                    }
					
					
					
                    heroWeapon.AddAbilityEvent +=  OnAbilityChange;
					
                    // Called directly so the ability icons match the new weapon without waiting
                    // for the hero to raise AddAbilityEvent.
                    OnAbilityChange();
					
                    int index = (int)_data.Quality;
					
					
                    // Clamps quality values past the end of colors. For example, with four colours
                    // and quality 5, it logs an error and uses colors[3].
                    if(index >= colors.Length)
                    {
                        Debug.LogError($"index:{index},{_data.Quality}");
                        index = colors.Length - 1;
                    }
					
                    BgColor = colors[index];
                }
				
                // Raised on every assignment, even when the same weapon is set again.
                NotifyPropertyChanged("Weapon");
            }
            get
            {
                return _data;
            }
        }

        Item.WeaponItem _data;
		
		
        /// <summary>
        /// Runs on AmmoRefilled. It refreshes the counts, then plays a short pulse up to 1.1 scale
        /// over 0.05s, then ResetScale eases back to 1 over 0.03s, and it spawns a pooled GetOre
        /// icon.
        /// </summary>
        void OnBulletAdd(Item.WeaponItem obj)
        {
            Onhpaction(obj);
            transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.05f).SetEase(Ease.OutSine).onComplete += ResetScale;
            ShowGetOreIcon();
        }

		
        readonly Color GreenColor     = new Color(0.29803923f , 0.6117647f  , 0.28627452f);
        readonly Color RedColor       = new Color(0.75686276f , 0.2627451f  , 0.13725491f);
        readonly Color BlueColor      = new Color(0.28627452f , 0.47058824f , 0.6117647f);
        readonly Color leftGreenColor = new Color(0.5686275f  , 0.7411765f  , 0.3882353f);
        readonly Color orangeColor    = new Color(0.8980392f  , 0.47843137f , 0.22745098f);
        readonly Color PurpleColor    = new Color(0.3882353f  , 0.7411765f  , 0.7254902f);
        
        

        /// <summary>
        /// Reads the bound _data field rather than the argument, so every event path shows the
        /// slot's current weapon. For a gun with Ammo 12 and MaxAmmo 30 the text becomes "12/30".
        /// For a sword the text is "-/-", MaxAmmoCount is -1 and the bar is full. Other weapon
        /// kinds leave the fields unchanged.
        /// </summary>
        void Onhpaction(Item.WeaponItem data)
        {
            if (_data.WeaponKind == Item.WeaponKind.Gun)
            {
                var weaponData = _data as Item.GunItem;
                var cartBulletCount = weaponData.MaxAmmo;
                // A MaxAmmo of -1 is shown as "-/-" with a full bar, and the division below is
                // skipped.
                if (cartBulletCount == -1)
                {
                    Bullet_Ammo = "-/-";
                    BulletPercent = 1f;
                }
                else
                {
                    Bullet_Ammo = weaponData.Ammo + "/" + cartBulletCount;
                    BulletPercent = (weaponData.AmmoValue / cartBulletCount);
                }
				
                MaxAmmoCount = cartBulletCount;
            }
            else
            {
                if (_data.WeaponKind == Item.WeaponKind.Sword)
                {
                    Bullet_Ammo = "-/-";
                    MaxAmmoCount = -1;
                    BulletPercent = 1f;
                }
            }
        }
		
        /// <summary>
        /// Toggles the flag and tells GameUI only when the flag turns on; turning it off sends no
        /// call.
        /// </summary>
        public void SwitchGetOre()
        {
            _isGetOreWeapon = !_isGetOreWeapon;
            if(_isGetOreWeapon)
            {
                GameUI.Instance.SetGetOreWeapon(_data);
            }
        }
		
		
    

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every bindable setter sends its notification through here; nothing happens when no
        /// listener is attached.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        void Awake ()
        {

        }
		
        /// <summary>
        /// Cached on first use so the pool lookup runs only once per slot.
        /// </summary>
        TrashManRecycleBin getOreRecycleBin;
        void ShowGetOreIcon ()
        {
            // First asks TrashMan for an existing pool under the path. If none exists, it loads
            // the prefab, creates a pool and registers it, so later slots reuse that shared pool.
            if (getOreRecycleBin == null)
            {
                string path = "ui/GetOre";
                getOreRecycleBin = TrashMan.recycleBinForGameObjectName(path);
                if (getOreRecycleBin == null)
                {
                    var obj = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path);
                    getOreRecycleBin = new TrashManRecycleBin(obj , path);
                    TrashMan.manageRecycleBin(getOreRecycleBin);
                }
            }
            var go = getOreRecycleBin.nextInstance();
            go.SetActive(true);
            // Parents with worldPositionStays false, then zeroes the local position, so the icon
            // appears at this slot's centre.
            go.transform.SetParent(transform , false);
            go.transform.localPosition = Vector3.zero;
        }

        void ResetScale ()
        {
            transform.DOScale(Vector3.one, 0.03f).SetEase(Ease.OutSine);
        }

        /// <summary>
        /// Adapts the hero's AddAbilityEvent signature; the argument is ignored and the refresh
        /// reads _data.
        /// </summary>
        void OnAbilityChange (Item.WeaponItem obj)
        {
            OnAbilityChange();
        }
        /// <summary>
        /// Matches icons to abilities by position. A null ability hides its slot. An ability whose
        /// "AbilityTexture" entry is found shows that sprite. An ability without that entry hides
        /// its slot and logs its Key. Slots past the ability array's length keep their previous
        /// state.
        /// </summary>
        void OnAbilityChange ()
        {
            if(icons == null)
            {
                UnityEngine.Debug.LogError("icons is null");
                return;
            }
            if(_data.RandomAbilityDatas != null)
            {
                for(int i = 0 , count = _data.RandomAbilityDatas.Length ; i < count ; i++)
                {
                    var item = _data.RandomAbilityDatas[i];
                    if(item == null)
                    {
                        if(icons[i] == null)
                        {
                            UnityEngine.Debug.LogError("icons: is null" + i);
                        }
                        else
                        {
                            icons[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        var texutreKv = item["AbilityTexture"];
						
                        if(texutreKv != null)
                        {
                            icons[i].gameObject.SetActive(true);
                            var texture = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(texutreKv.Value);
                            icons[i].sprite = texture;
                        }
                        else
                        {
                            icons[i].gameObject.SetActive(false);
                            UnityEngine.Debug.LogError("not find ability icon:" + item.Key);
                        }
                    }
					
                }
            }
            else
            {
                // A weapon without random abilities hides every icon slot.
                for(int i = 0 ; i < icons.Length ; i++)
                {
                    icons[i].gameObject.SetActive(false);
                }
            }
        }
    }
}

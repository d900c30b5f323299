/*
 * Shows a toast describing one weapon: its name, level, attack, quality tint and picture, plus one
 * row per ability. Create builds a mask under the given parent, instantiates the prefab from
 * Resources and fills it through SetWeaponInfo. The bound properties raise PropertyChanged only
 * when their value changes, and SetWeaponInfo sets the toast height to fit the visible ability
 * rows.
 */
using System;
using Rebellion.AssetBundles;
using Rebellion.Item;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class WeaponInfoToast : MaskToast, INotifyPropertyChanged
    {
        private string _weaponName;

        private Color _weaponColor;

        private string _level;

        private string _attack;

        private Sprite _weaponSprite;

        /// <summary>
        /// Filled in Awake by GetComponentsInChildren, which skips inactive objects, so only rows
        /// active at that moment are ever used.
        /// </summary>
        private WeaponAbilityInfoUI[] m_abilityInfoUIList;

        /// <summary>
        /// TopPanel height plus 20, measured once in Awake; the toast's total height starts from
        /// this value.
        /// </summary>
        private float m_fBaseHeight;

        [Binding]
        public string WeaponName
        {
            get
            {
                return _weaponName;
            }
            set
            {
                // An ordinal comparison counts null versus text as a change and null versus null
                // as equal.
                if (string.Compare(_weaponName, value, StringComparison.Ordinal) != 0)
                {
                    _weaponName = value;
                    RaisePropertyChanged("WeaponName");
                }
            }
        }

        [Binding]
        public Color WeaponColor
        {
            get
            {
                return _weaponColor;
            }
            set
            {
                if (_weaponColor != value)
                {
                    _weaponColor = value;
                    RaisePropertyChanged("WeaponColor");
                }
            }
        }

        [Binding]
        public string Level
        {
            get
            {
                return _level;
            }
            set
            {
                if (string.Compare(_level, value, StringComparison.Ordinal) != 0)
                {
                    _level = value;
                    RaisePropertyChanged("Level");
                }
            }
        }

        [Binding]
        public string Attack
        {
            get
            {
                return _attack;
            }
            set
            {
                if (string.Compare(_attack, value, StringComparison.Ordinal) != 0)
                {
                    _attack = value;
                    RaisePropertyChanged("Attack");
                }
            }
        }

        [Binding]
        public Sprite WeaponSprite
        {
            get
            {
                return _weaponSprite;
            }
            set
            {
                if (!(_weaponSprite == value))
                {
                    _weaponSprite = value;
                    RaisePropertyChanged("WeaponSprite");
                }
            }
        }

        public static WeaponInfoToast Create(WeaponItem magicWeapon, Transform parent)
        {
            MaskUI mask = MaskUI.Create(parent, 1f);
            // Instantiating an active prefab runs Awake before this returns, so the row list and
            // base height are ready for SetWeaponInfo.
            GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Toast/WeaponInfoToast"));
            WeaponInfoToast component = gameObject.GetComponent<WeaponInfoToast>();
            component.SetWeaponInfo(magicWeapon);
            component.SetMask(mask);
            return component;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void Awake()
        {
            base.Awake();
            m_abilityInfoUIList = GetComponentsInChildren<WeaponAbilityInfoUI>();
            m_fBaseHeight = base.transform.Find("TopPanel").GetComponent<RectTransform>().sizeDelta.y + 20f;
        }

        public void SetWeaponInfo(WeaponItem magicWeapon)
        {
            WeaponData weaponData = magicWeapon.WeaponData;
            WeaponName = weaponData.Name;
            Level = string.Format("等级.{0}", magicWeapon.Level);
            Attack = $"攻击力: {magicWeapon.Damage}";
            // The quality colour is dimmed to 30% alpha for the background tint.
            Color color = QualityColors.ToColor(magicWeapon.Quality);
            color.a = 0.3f;
            WeaponColor = color;
            WeaponSprite = AssetBundleManager.LoadAsset<Sprite>(magicWeapon.WeaponData.Texture);
            GetComponentInChildren<WeaponImageResize>().Resize();
            // Each shown row adds 130: with a TopPanel height of 200 the base is 220, and two
            // non-null abilities give 220 + 260 = 480.
            float rowHeight = 130f;
            float abilitiesHeight = 0f;
            if (magicWeapon.RandomAbilityDatas != null)
            {
                int abilityCount = magicWeapon.RandomAbilityDatas.Length;
                // The loop runs over rows, not abilities: abilities beyond the row count are not
                // shown, and rows past the ability count or with a null entry are hidden.
                for (int i = 0; i < m_abilityInfoUIList.Length; i++)
                {
                    if (i < abilityCount)
                    {
                        KVLib.KeyValue keyValue = magicWeapon.RandomAbilityDatas[i];
                        if (keyValue != null)
                        {
                            m_abilityInfoUIList[i].gameObject.SetActive(true);
                            string abilityText = LocalizationManager.Translate(keyValue.Key + GameConfig.DescriptionSuffix);
                            m_abilityInfoUIList[i].SetAbilityInfo(keyValue["AbilityTexture"].Value, abilityText);
                            abilitiesHeight += rowHeight;
                        }
                        else
                        {
                            m_abilityInfoUIList[i].gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        m_abilityInfoUIList[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (WeaponAbilityInfoUI weaponAbilityInfoUI in m_abilityInfoUIList)
                {
                    weaponAbilityInfoUI.gameObject.SetActive(false);
                }
            }
            // Only the height changes; the width keeps its prefab value.
            RectTransform component = GetComponent<RectTransform>();
            Vector2 sizeDelta = component.sizeDelta;
            sizeDelta.y = m_fBaseHeight + abilitiesHeight;
            component.sizeDelta = sizeDelta;
        }
    }
}

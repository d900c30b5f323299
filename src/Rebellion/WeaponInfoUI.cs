/*
 * Holds the detail panel for one weapon in the collection, exposed through UnityWeld bindable
 * properties. Each setter stores its value and raises PropertyChanged with the property's name so
 * bound views refresh. SetInfo fills every property from a CollectionItem and shows the icon,
 * unknown placeholder and award marker according to whether the item is unlocked.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class WeaponInfoUI : MonoBehaviour, INotifyPropertyChanged
    {
        private string _Name;
        [Binding]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Desc;
        [Binding]
        public string Description
        {
            get
            {
                return _Desc;
            }
            set
            {
                _Desc = value;
                OnPropertyChanged("Description");

            }
        }

        private int _Attack;
        [Binding]
        public int Attack
        {
            get
            {
                return _Attack;
            }
            set
            {
                _Attack = value;
                OnPropertyChanged("Attack");
            }
        }

        private int _PickedWeapons;
        [Binding]
        public int PickedWeapons
        {
            get { return _PickedWeapons; }
            set
            {
                _PickedWeapons = value;
                OnPropertyChanged("PickedWeapons");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly for bindings to pick up the
        /// change.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public GameObject UnknownGO;
        public Image Icon;
        public GameObject AwardGo;

        CollectionItem<int> mWeaponData;

        public void SetInfo(CollectionItem<int> data)
        {
            this.mWeaponData = data;

            var weaponData = data.Data as WeaponData;
            // The name is wrapped in brackets, so a weapon named X is shown as "[X]".
            Name = string.Format("[{0}]", weaponData.Name);
            // The localization key is "weapon_" plus the id plus the configured suffix; for
            // example, id 12 gives "weapon_12" followed by GameConfig.DescriptionSuffix.
            Description = LocalizationManager.Translate(string.Format("weapon_{0}{1}", weaponData.Id, GameConfig.DescriptionSuffix));
            // Takes the value GetLevelValue returns for the weapon's Damage with arguments 0 and
            // 1f, truncated toward zero to an int.
            Attack = (int)WeaponItem.GetLevelValue(weaponData.Damage, 0, 1f);
            //计算获得武器数量
            PickedWeapons = (int)ModuleLocator.Get<GameStatistics>().GetWeaponStat(weaponData.Id);

            UnknownGO.SetActive(!data.Unlocked);
            Icon.gameObject.SetActive(data.Unlocked);

            if (data.Unlocked)
            {
                // SetNativeSize resizes the Image to the sprite's own pixel size.
                Icon.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(weaponData.Texture);
                Icon.SetNativeSize();
            }

            // The award marker is shown only when the item is both unlocked and has IsAward set.
            AwardGo.SetActive(data.Unlocked && data.IsAward);
        }

        public void OnGetAward()
        {
            // Writes the selected item's key to the log.
            UnityEngine.Debug.Log("领取图鉴奖励:" + this.mWeaponData.Key);

        }
    }
}

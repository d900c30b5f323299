/*
 * Bindable model for an upgrade window. Each property setter stores its value and raises
 * PropertyChanged, so UnityWeld bindings can refresh the view. Subclasses fill in the values,
 * switch between the normal and max-level layouts with ShowMaxLevelState, and override
 * OnUpgradeClicked to handle the button.
 */
using System.ComponentModel;
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
    public class UpgradeUI : WindowBase, INotifyPropertyChanged
    {
        protected string titleText;
        [Binding]
        public string Title
        {
            get { return titleText; }
            // Unlike the other setters, Title raises PropertyChanged even when the new value
            // equals the old one.
            set
            {
                titleText = value;
                OnPropertyChanged("Title");
            }
        }

        protected int upgradePriceValue;
        [Binding]
        public int UpgradePrice
        {
            get { return upgradePriceValue; }
            set
            {
                if (upgradePriceValue == value) return;
                upgradePriceValue = value;
                OnPropertyChanged("UpgradePrice");
            }
        }

        protected string progressTextValue;
        [Binding]
        public string ProgressText
        {
            get { return progressTextValue; }
            set
            {
                if (progressTextValue == value) return;
                progressTextValue = value;
                OnPropertyChanged("ProgressText");
            }
        }

        protected float progressValue;
        [Binding]
        public float Progress
        {
            get { return progressValue; }
            set
            {
                // The float comparison is exact, so any difference, however small, raises a
                // notification.
                if (progressValue == value) return;
                progressValue = value;
                OnPropertyChanged("Progress");
            }
        }

        protected string descriptionText;
        [Binding]
        public string Description
        {
            get { return descriptionText; }
            set
            {
                if (descriptionText == value) return;
                descriptionText = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// All three must be non-null before ShowMaxLevelState is called.
        /// </summary>
        public GameObject _upgradeButtonGO, _descriptionGO, _maxLvGO;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, values are still stored, but no notification goes out.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets a fixed default title at startup, which notifies any binding that is already
        /// subscribed.
        /// </summary>
        void Awake()
        {
            Title = "宠物生命升级";
        }

        /// <summary>
        /// Passing true hides the upgrade button and description and shows the max-level marker;
        /// passing false does the reverse.
        /// </summary>
        protected void ShowMaxLevelState(bool b)
        {
            if(b)
            {
                _upgradeButtonGO.SetActive(false);
                _descriptionGO.SetActive(false);
                _maxLvGO.SetActive(true);
            }
            else
            {
                _upgradeButtonGO.SetActive(true);
                _descriptionGO.SetActive(true);
                _maxLvGO.SetActive(false);
            }
        }

        /// <summary>
        /// Empty here; subclasses override it to carry out the upgrade.
        /// </summary>
        public virtual void OnUpgradeClicked()
        {

        }
    }
}

/*
 * Presents one ornament slot to UnityWeld bindings. Assigning Ornament loads the item's sprite and
 * toggles the icon, and Count toggles the count text. ShowInfo shows the item's first ability as a
 * message, and SetSelected asks the owning OrnamentsPanel to select this slot. OrnamentsPanel
 * assigns Panel when it creates the slot.
 */
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;
using UnityEngine.Events;

namespace Rebellion
{
    [UnityWeld.Binding.Binding]
    /// <summary>
    /// 装饰信息
    /// </summary>
    public class OrnamentInfoUI : NotifyPropertyBehavior
    {
        /// <summary>
        /// Invoked each time EnableIcon is set; when set through Ornament, Icon has already
        /// changed, so listeners can resize to the new sprite.
        /// </summary>
        public UnityEvent SetNativeSizeEvent;
        private Sprite _icon;
        private bool _enableIcon;
        private Item.Item _ornament;
        private int _count;
        private bool _enableCountText;
        private OrnamentsPanel _panel;
        [UnityWeld.Binding.Binding]
        public Sprite Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged("Icon");
            }
        }
        [UnityWeld.Binding.Binding]
        public bool EnableIcon
        {
            get { return _enableIcon; }
            private set
            {
                _enableIcon = value;
                if (SetNativeSizeEvent != null) { SetNativeSizeEvent.Invoke(); };
                RaisePropertyChanged("EnableIcon");
            }
        }
        [UnityWeld.Binding.Binding]
        public Item.Item Ornament
        {
            get { return _ornament; }
            set
            {
                _ornament = value;
                if (_ornament != null)
                {
                    Icon = AssetBundleManager.LoadAsset<Sprite>(_ornament.ItemDataBase.Texture);
                    // The icon is enabled only if the asset load returned a sprite.
                    EnableIcon = Icon != null;
                }
                else
                {
                    Icon = null;
                    EnableIcon = false;
                }
            }

        }
        [UnityWeld.Binding.Binding]
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                // Count text shows only for stacks above one, so 0 and 1 hide it.
                EnableCountText = _count > 1;
                RaisePropertyChanged("Count");
            }
        }
        [UnityWeld.Binding.Binding]
        public bool EnableCountText
        {
            get { return _enableCountText; }
            private set
            {
                _enableCountText = value;
                RaisePropertyChanged("EnableCountText");
            }
        }
        public OrnamentsPanel Panel
        {
            get { return _panel; }
            set { _panel = value; }
        }
        public void ShowInfo()
        {
            if (_ornament == null)
                return;
           // The ornament's data must be an ItemData with at least one ability; the first ability
           // serves as the localization key.
           var ability = ((ItemData)_ornament.ItemDataBase).Abilities[0];
            // The message is the translated ability name, a colon, then the translation of the
            // same key with GameConfig.DescriptionSuffix appended.
            Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show(LocalizationManager.Translate(ability) + ":" + LocalizationManager.Translate(ability + GameConfig.DescriptionSuffix), 3f);
        }
        /// <summary>
        /// Panel must have been set, which OrnamentsPanel does for every slot it instantiates.
        /// </summary>
        public void SetSelected()
        {
            Panel.SetSelected(gameObject);
        }
    }
}

/*
 * Collection window that shows the gold and diamond totals and switches the creep, weapon and
 * ability panels on and off from toggles. Awake looks up the text and icon children by path and
 * publishes the static Instance. Start seeds both totals from PlayerData and subscribes to their
 * update events, which OnDestroy removes again. Gold and Soul are bindable properties that raise
 * PropertyChanged only when the value actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityWeld.Binding;
using System.ComponentModel;

namespace Rebellion
{
    [Binding]
    public class CollectionsUI : WindowBase
    {
        public GameObject CreepPanelGO;
        public GameObject WeaponPanelGO;
        public GameObject AbilityPanelGO;
        Text goldText;
        /// <summary>
        /// Setting an equal value returns early, so bound views get no redundant change
        /// notifications.
        /// </summary>
        [Binding]
        public int Gold
        {
            get { return gold; }
            set
            {
                if (gold == value)
                {
                    return;
                }
                gold = value;
                Notify("Gold");
            }
        }
        int gold;
        Text diamondText;
        /// <summary>
        /// Holds the diamond total, set by OnDiamondValueChanged from the DiamondUpdate event.
        /// </summary>
        [Binding]
        public int Soul
        {
            get { return soul; }
            set
            {
                if (soul == value)
                {
                    return;
                }
                soul = value;
                Notify("Soul");
            }
        }
        int soul;


        public Image goldIcon;
        public Image diamondIcon;

        private void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            { 
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
            }
        }

        public static CollectionsUI Instance;

        private void Awake()
        {
            // These lookups run in Awake, before Start calls the handlers that write to the text
            // fields. A missing child makes Find return null, and the GetComponent call on it then
            // throws.
            goldText = transform.Find("Panel2/Image/GameObject/goldText").GetComponent<Text>();
            diamondText = transform.Find("Panel2/Image/GameObject/drillText").GetComponent<Text>();

            // These assignments replace whatever images were set on the public icon fields
            // beforehand.
            goldIcon = transform.Find("Panel2/Image/GameObject/goldIcon").GetComponent<Image>();
            diamondIcon = transform.Find("Panel2/Image/GameObject/drillIcon").GetComponent<Image>();

            Instance = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Use this for initialization
        void Start()
        {
            var cm = ModuleLocator.Get<PlayerData>();
            // Both totals are set from the current PlayerData values before subscribing, so the
            // window shows them without waiting for an event.
            OnDiamondValueChanged(cm.Diamond);
            OnGoldValueChanged(cm.Gold);
            EventBus.AddEvent<int>("DiamondUpdate", new MessageHandler<int>(OnDiamondValueChanged));
            EventBus.AddEvent<int>("GoldUpdate", new MessageHandler<int>(OnGoldValueChanged));
        }

        private void OnDestroy()
        {
            EventBus.RemoveEvent<int>("DiamondUpdate", new MessageHandler<int>(OnDiamondValueChanged));
            EventBus.RemoveEvent<int>("GoldUpdate", new MessageHandler<int>(OnGoldValueChanged));
            // Clearing Instance stops the destroyed window from being reached through the static
            // field.
            Instance = null;
        }

        void OnDiamondValueChanged(int diamondValue)
        {
            Soul = diamondValue;
            diamondText.text = diamondValue.ToString();
        }

        void OnGoldValueChanged(int goldValue)
        {
            Gold = goldValue;
            goldText.text = goldValue.ToString();
        }

        /// <summary>
        /// Each panel toggle plays sound 9008, shows its panel while on and hides it when off.
        /// </summary>
        public void OnCreepToggleChanged(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            CreepPanelGO.SetActive(isOn);
        }

        public void OnWeaponToggleChanged(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            WeaponPanelGO.SetActive(isOn);
        }

        public void OnAbilityToggleChanged(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            AbilityPanelGO.SetActive(isOn);
        }
    }

}

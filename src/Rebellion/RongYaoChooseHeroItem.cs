/*
 * A toggle cell that shows a hero's head icon and reports that hero to the RongYaoUI when it is
 * switched on. Component lookup and listener setup happen once, either in Start or in SetHero,
 * whichever runs first. The listeners are removed on destroy.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Rebellion
{
    public class RongYaoChooseHeroItem : MonoBehaviour
    {
        private Toggle _toggle;
        private Image HeadImg;
        private int _heroID;
        private RongYaoUI _rongYaoUI;

        private void Start()
        {
            GetComponet();
        }

        void GetComponet()
        {
            // The null check lets SetHero run before Start without looking up components twice or
            // adding a second listener.
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
                HeadImg = transform.Find("head").GetComponent<Image>();
                _toggle.onValueChanged.AddListener(OnClickComfirmBn);
            }
        }
        public void SetHero(int heroID, RongYaoUI rongYaoUI)
        {
            _heroID = heroID;
            _rongYaoUI = rongYaoUI;
            GetComponet();
            HeadImg.sprite = AssetBundleManager.LoadAsset<Sprite>("hero_icon", "head_" + heroID);
        }
        private void OnDestroy()
        {
            // Assumes GetComponet ran. Otherwise _toggle is null here.
            _toggle.onValueChanged.RemoveAllListeners();
        }
        public void OnClickComfirmBn(bool isOn)
        {
            if (isOn)
            {
                _rongYaoUI.OnClickChooseHero(_heroID);
            }
        }
    }
}

/*
 * Shows a statue panel with a name, a description and an icon. It switches between a hero name
 * block and a creep name block.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public sealed class StatueUI : GameDialogBase
    {
        [SerializeField] private Text _descriptionText;

        [SerializeField] private Image _icon;

        [SerializeField] private GameObject _heroNameObj;

        [SerializeField] private GameObject _creepNameObj;

        void Start()
        {
            gameObject.SetActive(false);
        }

        public void Show(bool isHero, string keyText, string descKeyText, string texStr)
        {
            gameObject.SetActive(true);
            // Exactly one of the two name blocks is visible, chosen by isHero.
            _heroNameObj.SetActive(isHero);
            _creepNameObj.SetActive(!isHero);
            if (isHero)
                _heroNameObj.GetComponentInChildren<Text>().text = keyText;
            else
                _creepNameObj.GetComponentInChildren<Text>().text = keyText;

            // The description string is displayed as given, with no translation.
            _descriptionText.text = descKeyText;
            _icon.sprite = AssetBundleManager.LoadAsset<Sprite>(texStr);
            // Resizes the icon to the loaded sprite's own pixel size.
            _icon.SetNativeSize();
        }
    }
}

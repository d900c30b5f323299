/*
 * Shows one ability row: Awake caches the Image under the child "Icon" and the Text under "Text",
 * and SetAbilityInfo, which needs Awake to have run first, loads the sprite by path and sets the
 * text.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class WeaponAbilityInfoUI : MonoBehaviour
    {
        private Image m_icon;

        private Text m_text;

        private void Awake()
        {
            m_icon = base.transform.Find("Icon").GetComponent<Image>();
            m_text = base.transform.Find("Text").GetComponent<Text>();
        }

        public void SetAbilityInfo(string iconPath, string str)
        {
            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(iconPath);
            m_icon.sprite = sprite;
            m_text.text = str;
        }
    }
}

/*
 * Swaps a toggle's icon between its on and off sprites each time OnValueChanged receives the new
 * state, playing sound 9008 first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class CollectionToggleUI : MonoBehaviour
    {
        public Image Icon;
        public Sprite OnSprite;
        public Sprite OffSprite;
        public Color OnColor;
        public Color OffColor;

        public void OnValueChanged(bool isOn)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            if (isOn)
            {
                Icon.sprite = OnSprite;
            }
            else
            {
                Icon.sprite = OffSprite;
            }
        }
    }
}

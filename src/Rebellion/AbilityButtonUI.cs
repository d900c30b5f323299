/*
 * Drives an ability button's cooldown overlay. Setting CoolDown starts a countdown that Update
 * advances each frame, growing the overlay's fill from empty to full and then restoring full
 * opacity. AbilityIcon swaps the overlay sprite. Both setters use the image that Awake looks up,
 * so they must not be called before Awake has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rebellion
{
    public sealed class AbilityButtonUI : MonoBehaviour
    {
        private string abilityIcon;
        private float coolDown;
        private float coolDownTicker;
        private bool isCoolingDown;
        private Image coolDownImage;
        private EventTrigger eventTrigger;

        public string AbilityIcon
        {
            get => abilityIcon;
            set
            {
                if (abilityIcon == value) return;
                abilityIcon = value;
                // Loads the sprite named by the icon plus the suffix "_1"; the equality check
                // above skips the reload when the same name is set again.
                coolDownImage.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(abilityIcon + "_1");
            }
        }

        public float CoolDown
        {
            get => coolDown;
            set
            {
                // A zero duration is ignored, so it neither restarts nor cancels a cooldown that
                // is already running.
                if (value == 0)
                {
                    return;
                }

                coolDown = value;
                coolDownTicker = 0;
                isCoolingDown = true;
                coolDownImage.color = new Color(1, 1, 1, 0.5f);
            }
        }

        public float CoolDownTicker
        {
            get => coolDownTicker;
            set
            {
                coolDownTicker = value;
            }
        }

        private void Awake()
        {
            coolDownImage = transform.Find("cool_down").GetComponent<Image>();
            eventTrigger = this.GetComponent<EventTrigger>();
        }

        private void Update()
        {
            if (isCoolingDown)
            {
                coolDownTicker += Time.deltaTime;
                // Example: with CoolDown 4, after 1 second of frames the fill is 0.25.
                coolDownImage.fillAmount = coolDownTicker / coolDown;
                if (coolDownTicker >= coolDown)
                {
                    isCoolingDown = false;
                    coolDownImage.fillAmount = 1.0f;
                    coolDownImage.color = Color.white;
                }
            }
        }
    }
}

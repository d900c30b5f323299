// ReSharper disable once CheckNamespace
using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public sealed class ChargeUI : MonoBehaviour
    {
        private const float UPGRADE_PERFECT_CHARGE_TIME = 1f;
        private Image _image;
        private ChargeCmp _chargeCmp;
        /// <summary>
        /// The setter moves both event subscriptions from the old component to the new one, so
        /// after a replacement or null the old component no longer drives this bar. Unity's bool
        /// check also treats a destroyed component as absent.
        /// </summary>
        public ChargeCmp Charge
        {
            get { return _chargeCmp; }
            set
            {
                if (_chargeCmp)
                {
                    _chargeCmp.ChargeProgressEvent -= OnChargeProgressChanged;
                    _chargeCmp.InterruptChargeEvent -= InterruptChargeEvent;
                }

                _chargeCmp = value;

                if (_chargeCmp)
                {
                    _chargeCmp.ChargeProgressEvent += OnChargeProgressChanged;
                    _chargeCmp.InterruptChargeEvent += InterruptChargeEvent;
                }
            }
        }

        public bool IsCharging
        {
            get
            {
                if (_chargeCmp == null)
                    return false;

                return _chargeCmp.IsCharging;
            }
        }

        private void Awake()
        {
            _image = GetComponent<Image>();
            _image.fillAmount = 0;
        }

        public void Begin()
        {
            // Nothing happens without a component, while the sibling WeaponController is cooling
            // down, or when ChargeCmp.Begin refuses; only then is the bar shown and reset to
            // empty.
            if (!_chargeCmp || _chargeCmp.GetComponent<Item.WeaponController>().IsCoolingDown)
                return;

            if (!_chargeCmp.Begin(UPGRADE_PERFECT_CHARGE_TIME))
            {
                return;
            }

            gameObject.SetActive(true);
            _image.fillAmount = 0;
        }

        /// <summary>
        /// An interrupt from the component runs the same path as an explicit End.
        /// </summary>
        private void InterruptChargeEvent()
        {
            End();
        }

        /// <summary>
        /// The bar is hidden before the component check, so it hides even with no component; the
        /// result is false then, otherwise ChargeCmp.End's result.
        /// </summary>
        public bool End()
        {
            gameObject.SetActive(false);

            if (!_chargeCmp) return false;

            return _chargeCmp.End();
        }

        private void OnChargeProgressChanged(float fillAmount)
        {
            _image.fillAmount = fillAmount;
        }
    }
}

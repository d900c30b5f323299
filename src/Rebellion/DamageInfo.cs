/*
 * Carries one hit's damage as base plus bonus with a cached Total, along with the crit flag,
 * damage kind, optional bullet data and whether to show a popup.
 */
using UnityEngine;

namespace Rebellion
{
    public class DamageInfo
    {
        public float Total;
        private float baseValue;
        private float bonusValue;
        public bool IsCrit;
        public DamageKind DamageType;

        /// <summary>
        /// Setting BaseValue does not refresh Total; Total is recomputed only in the constructor or
        /// when BonusValue changes.
        /// </summary>
        public float BaseValue{
            get
            {
                return baseValue;
            }
            set
            {
                baseValue = value;
            }
        }
        public float BonusValue{
            get
            {
                return bonusValue;
            }
            set
            {
                // Assigning an equal bonus returns early, so after a base change, setting the same
                // bonus still leaves Total stale.
                if(bonusValue == value){
                    return;
                }
                bonusValue = value;
                Total = baseValue + bonusValue;
            }
        }

        public BulletData Bullet;

        public bool ShowPopup;

        public DamageInfo(float baseValue_, float bonusValue_, bool isCrit, DamageKind damageType = DamageKind.Normal, bool showPopup = true)
        { 
            baseValue = baseValue_;
            bonusValue = bonusValue_; 
            Total = baseValue + bonusValue;
            IsCrit = isCrit; 
            DamageType = damageType;
            ShowPopup = showPopup;
        }
    }
}

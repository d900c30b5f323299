/*
 * Keeps a float fire-rate value in StatStore behind an offset and salt. Reads verify the local
 * encoded copy against the stored total and resync from the store when they differ. The first
 * assignment, made by either constructor, appends the instance hash code to the key, so every
 * later read and write uses that key.
 */
using UnityEngine;
namespace Rebellion
{
    /// <summary>
    /// 武器射速
    /// </summary>
    public sealed class AttackSpeedStat : StatBase
    {
        private bool m_HasKeyNameSetted;
        /// <summary>
        /// Encoded float: the real value plus the key's integer offset from StatStore.
        /// </summary>
        private float m_LastPrefsVal;
        public float BaseValue { get; set; }
        public float Value
        {
            get
            {
                int currVal = StatStore.GetSalt(AttackSpeed_ValueKey);
                float prefsVal = StatStore.GetTotalFloat(AttackSpeed_ValueKey);

                //如果不相等,做特殊處理
                if (!Mathf.Approximately(m_LastPrefsVal + currVal, prefsVal))
                {
                    ModuleLocator.Get<PlayerData>().ReportError(AttackSpeed_ValueKey, StatStore.ToDisplayFloat(AttackSpeed_ValueKey, m_LastPrefsVal).ToString());
                    // The store copy minus the salt becomes the new local encoded value, and later
                    // reads compare against it.
                    m_LastPrefsVal = prefsVal - currVal;
                }
                return StatStore.ToDisplayFloat(AttackSpeed_ValueKey, m_LastPrefsVal);
            }
            set
            {
                if (!m_HasKeyNameSetted)
                {
                    AttackSpeed_ValueKey = AttackSpeed_ValueKey + this.GetHashCode();
                    m_HasKeyNameSetted = true;
                }
                m_LastPrefsVal = StatStore.ToStoredFloat(AttackSpeed_ValueKey, value);
                StatStore.SaveValue(AttackSpeed_ValueKey, m_LastPrefsVal);
            }
        }


        private string AttackSpeed_ValueKey = "AttackSpeed_Value";
        /// <summary>
        /// 武器射速
        /// </summary>
        public AttackSpeedStat()
        {
            // The parameterless constructor defaults both the base and the live value to 1.
            this.BaseValue = 1f;
            this.Value = 1f;
        }

        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public AttackSpeedStat(float initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

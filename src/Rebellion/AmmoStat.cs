/*
 * Holds an ammo count whose live value is kept in StatStore instead of a plain field. The setter
 * encodes the value with a per-key offset and saves it. The getter compares a local encoded copy
 * against the store, reports and resyncs on a mismatch, then decodes.
 */
using UnityEngine;
namespace Rebellion
{
    /// <summary>
    /// 子彈量
    /// </summary>
    public sealed class AmmoStat : StatBase
    {
        private bool m_HasKeyNameSetted;
        /// <summary>
        /// Encoded value from the last save, meaning the real value plus this key's fixed offset.
        /// </summary>
        private int m_LastPrefsVal;
        /// <summary>
        /// 基礎值
        /// </summary>
        public int BaseValue { get; private set; }
        /// <summary>
        /// 最終值
        /// </summary>
        public int Value
        {
            get
            {
                int currVal = StatStore.GetSalt(AmmoValueKey);
                int prefsVal = StatStore.GetTotal(AmmoValueKey);

                //如果不相等,做特殊處理
                if (m_LastPrefsVal + currVal != prefsVal)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(AmmoValueKey, StatStore.ToDisplayValue(AmmoValueKey, m_LastPrefsVal).ToString());
                    m_LastPrefsVal = prefsVal - currVal;
                }

                return StatStore.ToDisplayValue(AmmoValueKey, m_LastPrefsVal);
            }
            set
            {
                if (!m_HasKeyNameSetted)
                {
                    // Runs once, from the constructor, so the key has this instance's hash code
                    // appended before any offset is created for it.
                    AmmoValueKey = AmmoValueKey + this.GetHashCode();
                    m_HasKeyNameSetted = true;
                }

                m_LastPrefsVal = StatStore.ToStoredValue(AmmoValueKey, value);
                StatStore.SaveValue(AmmoValueKey, m_LastPrefsVal);
            }
        }

        private string AmmoValueKey = "Ammo_Value";

        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public AmmoStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

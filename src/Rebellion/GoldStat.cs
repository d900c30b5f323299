/*
 * Holds a gold amount that is encoded and saved through StatStore. Reads cross-check the local
 * encoded copy against the stored total and salt, and report and resync when they disagree. Every
 * assignment, including the constructor's, raises the NotifyingStat change event after saving.
 * Reads never raise the event, even when they resync.
 */
using UnityEngine;
namespace Rebellion
{
    /// <summary>
    /// 隨身金錢
    /// </summary>
    public sealed class GoldStat : NotifyingStat
    {
        /// <summary>
        /// Plain field behind BaseValue; it is not stored in StatStore.
        /// </summary>
        private int m_HPBaseValue;
        private bool m_HasKeyNameSetted;
        private int m_LastPrefsVal;
        /// <summary>
        /// 基礎值
        /// </summary>
        public int BaseValue
        {
            get { return m_HPBaseValue; }
            set { m_HPBaseValue = value; }
        }
        /// <summary>
        /// 最終值
        /// </summary>
        public int Value
        {
            get
            {
                int currVal = StatStore.GetSalt(Goldkey);
                int prefsVal = StatStore.GetTotal(Goldkey);

                //如果不相等,做特殊處理
                if (m_LastPrefsVal + currVal != prefsVal)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(Goldkey, StatStore.ToDisplayValue(Goldkey, m_LastPrefsVal).ToString());
                    m_LastPrefsVal = prefsVal - currVal;
                }

                return StatStore.ToDisplayValue(Goldkey, m_LastPrefsVal);
            }
            set
            {
                if (!m_HasKeyNameSetted)
                {
                    // Only the first set appends the hash code, so the offset and the saved
                    // entries all live under the suffixed key.
                    Goldkey = Goldkey + this.GetHashCode();
                    m_HasKeyNameSetted = true;
                }
                m_LastPrefsVal = StatStore.ToStoredValue(Goldkey, value);
                StatStore.SaveValue(Goldkey, m_LastPrefsVal);

                // Raised after SaveValue, so listeners reading Value get the new amount.
                RaiseChanged();
            }
        }

        private string Goldkey = "Gold_Value";

        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public GoldStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

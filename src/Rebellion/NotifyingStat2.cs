/*
 * Holds an int amount in a plain field and raises the NotifyingStat change event whenever Value is
 * assigned. BaseValue is an unchecked public field wrapper, and changing it raises no event.
 */
namespace Rebellion
{
    /// <summary>
    /// 關卡金錢
    /// </summary>
    public sealed class NotifyingStat2 : NotifyingStat
    {
        private int m_HPBaseValue;
        /// <summary>
        /// Plain field; nothing here passes it through StatStore, unlike GoldStat.
        /// </summary>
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
                return m_LastPrefsVal;
            }
            set
            {
                m_LastPrefsVal = value;
                // Raised on every assignment, even when the new value equals the old one.
                this.RaiseChanged();
            }
        }

        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public NotifyingStat2(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

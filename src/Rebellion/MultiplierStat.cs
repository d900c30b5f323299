/*
 * Holds a float multiplier in a plain field and raises the NotifyingStat change event on every
 * assignment. The constructors assign Value, so construction raises the event too. BaseValue can
 * only be set inside the class.
 */
namespace Rebellion
{
    /// <summary>
    /// 英雄基本傷害值
    /// </summary>
    public sealed class MultiplierStat : NotifyingStat
    {
        /// <summary>
        /// Plain field despite its name; nothing here passes it through StatStore.
        /// </summary>
        private float m_LastPrefsVal;

        /// <summary>
        /// 基礎值
        /// </summary>
        public float BaseValue { get; private set; }

        /// <summary>
        /// 最終值
        /// </summary>
        public float Value
        {
            get
            {
                return m_LastPrefsVal;
            }
            set
            {
                m_LastPrefsVal = value;
                this.RaiseChanged();
            }
        }
        /// <summary>
        /// 英雄基本傷害值
        /// </summary>
        public MultiplierStat()
        {
            this.BaseValue = 1f;//初始化傷害，不可重新設定
            // Assigning through the property fires RaiseChanged during construction as well.
            this.Value = this.BaseValue;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public MultiplierStat(float initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

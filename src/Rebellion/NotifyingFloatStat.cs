namespace Rebellion
{
    /// <summary>
    /// 核彈 傷害值
    /// </summary>
    public sealed class NotifyingFloatStat : NotifyingStat
    {
        /// <summary>
        /// Held plain, not salted; each set raises the change.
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
        /// 核彈 傷害值 初始化
        /// </summary>
        public NotifyingFloatStat()
        {
            // With no argument both base and value start at 0, and the Value set raises a change
            // during construction.
            this.BaseValue = 0f;
            this.Value = 0f;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public NotifyingFloatStat(float initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

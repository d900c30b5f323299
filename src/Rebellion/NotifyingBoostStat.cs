/*
 * Keeps a float boost value in a plain field and raises the change event on every assignment,
 * including the one made by the constructor. Unlike some sibling stats, BaseValue has a public
 * setter, so outside code can change the base without any notification.
 */
namespace Rebellion
{
    /// <summary>
    /// 暴擊傷害提升
    /// </summary>
    public sealed class NotifyingBoostStat : NotifyingStat
    {
        /// <summary>
        /// Plain backing field; it is not encoded or saved anywhere.
        /// </summary>
        private float m_LastPrefsVal;

        /// <summary>
        /// 基礎值
        /// </summary>
        public float BaseValue { get; set; }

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
        /// 暴擊傷害提升
        /// </summary>
        public NotifyingBoostStat()
        {
            this.BaseValue = 0f;//初始化狀態提供
            // Going through the setter raises the change event once, with the default of 0.
            this.Value = 0f;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public NotifyingBoostStat(float initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

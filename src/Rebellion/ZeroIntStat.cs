namespace Rebellion
{
    /// <summary>
    /// 總攻擊的次數
    /// </summary>
    public sealed class ZeroIntStat : StatBase
    {
        /// <summary>
        /// 基礎值
        /// </summary>
        public int BaseValue { get; private set; }

        /// <summary>
        /// 最終值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 攻擊次數 初始化
        /// </summary>
        public ZeroIntStat()
        {
            // Starts at 0 unless a value is given. BaseValue can't change afterwards, and Value
            // has no range check.
            this.BaseValue = 0;
            this.Value = this.BaseValue;
        }
        /// <summary>
        /// 攻擊次數 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public ZeroIntStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

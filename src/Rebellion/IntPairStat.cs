namespace Rebellion
{
    /// <summary>
    /// 城堡血量
    /// </summary>
    public sealed class IntPairStat : StatBase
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
        /// 城堡血量 HP 初始化
        /// </summary>
        public IntPairStat()
        {
            // Both start at 100 by default; BaseValue is fixed after construction while Value
            // changes freely.
            this.BaseValue = 100;
            this.Value = 100;
        }
        /// <summary>
        /// 城堡血量 HP 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public IntPairStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

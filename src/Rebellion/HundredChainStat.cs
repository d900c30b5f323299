namespace Rebellion
{
    /// <summary>
    /// 子彈量
    /// </summary>
    public sealed class HundredChainStat : StatBase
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
        /// 初始化(預設100)
        /// </summary>
        public HundredChainStat()
        {
            this.BaseValue = 100;
            // Value copies BaseValue, so both start at 100; BaseValue can't be set from outside
            // afterwards.
            this.Value = this.BaseValue;
        }

        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public HundredChainStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

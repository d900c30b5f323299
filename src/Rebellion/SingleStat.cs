namespace Rebellion
{
    /// <summary>
    /// 武器資料
    /// </summary>
    public sealed class SingleStat : StatBase
    {
        /// <summary>
        /// 最終值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public SingleStat(int initValue)
        {
            // Only one value is kept; there is no base to reset to.
            this.Value = initValue;
        }
    }
}

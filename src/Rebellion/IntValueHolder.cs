namespace Rebellion
{
    /// <summary>
    /// 鑽石
    /// </summary>
    public sealed class IntValueHolder : StatBase
    {
        /// <summary>
        /// 附加值
        /// </summary>
        public int IntValue { get; set; }

        /// <summary>
        /// 初始化鑽石數值
        /// </summary>
        /// <param name="initValue"></param>
        public IntValueHolder(int initValue)
        {
            // A single plain value, with no base copy and no salting.
            this.IntValue = initValue;
        }
    }
}

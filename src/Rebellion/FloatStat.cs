namespace Rebellion
{
    /// <summary>
    /// 核彈 冷卻時間
    /// </summary>
    public sealed class FloatStat : StatBase
    {
        /// <summary>
        /// The base stays at the constructor's value; only Value can be changed afterwards.
        /// </summary>
        public float BaseValue { get; private set; }
        public float Value { set; get; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public FloatStat(float initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

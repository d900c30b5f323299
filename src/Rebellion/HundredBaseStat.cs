namespace Rebellion
{
    /// <summary>
    /// 英雄Boss血量
    /// </summary>
    public sealed class HundredBaseStat : StatBase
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
        public HundredBaseStat()
        {
            // With no argument both base and value start at 100; afterwards only Value can change,
            // since the BaseValue setter is private.
            this.BaseValue = 100;
            this.Value = 100;
        }
        /// <summary>
        /// 初始化數值
        /// </summary>
        /// <param name="initValue"></param>
        public HundredBaseStat(int initValue)
        {
            this.BaseValue = initValue;
            this.Value = initValue;
        }
    }
}

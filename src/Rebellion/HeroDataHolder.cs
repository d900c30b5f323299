namespace Rebellion
{
    /// <summary>
    /// HeroData
    /// </summary>
    public sealed class HeroDataHolder : StatBase
    {
        /// <summary>
        /// 英雄資料
        /// </summary>
        public HeroData Hero { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public HeroDataHolder(HeroData initValue)
        {
            // The reference is stored as given, null included, and can't be replaced from outside.
            this.Hero = initValue;
        }
    }
}

namespace Rebellion
{
    /// <summary>
    /// Bullet資料
    /// </summary>
    public sealed class BulletDataHolder : StatBase
    {
        /// <summary>
        /// 子彈資料
        /// </summary>
        public BulletData Bullet { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public BulletDataHolder(BulletData initValue)
        {
            // The reference is stored as given, null included, and can't be replaced from outside.
            this.Bullet = initValue;
        }
    }
}

namespace Rebellion
{
    /// <summary>
    /// enemyData
    /// </summary>
    public sealed class CreepDataHolder : StatBase
    {
        /// <summary>
        /// 敵人資料
        /// </summary>
        public CreepData Creep { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="initValue"></param>
        public CreepDataHolder(CreepData initValue)
        {
            // The reference is stored as given, null included, and can't be replaced from outside.
            this.Creep = initValue;
        }
    }
}

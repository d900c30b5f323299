/*
 * Tracks a head-shot chance in three parts: a plain base chance, a live chance kept encoded in
 * StatStore and checked on every read, and a plain bonus chance. All three setters cap values at
 * 100 but set no lower bound, so negative values pass through. The constructor zeroes all three,
 * and its Chance assignment fixes the instance-specific store key.
 */
namespace Rebellion
{
    /// <summary>
    /// 武器爆頭殺
    /// </summary>
    public sealed class HeadShotStats : StatBase
    {
        /// <summary>
        /// Plain backing field for BaseChance; it never goes through StatStore.
        /// </summary>
        private int m_LastPrefsValue;
        private bool m_HasKeyNameSetted;
        /// <summary>
        /// Encoded chance from the last save, compared with the store total minus the salt on each
        /// read.
        /// </summary>
        private int m_AdditivePrefsVal;
        private int m_BonusValue;
        /// <summary>
        /// 最大爆頭殺 value 為 + 攻击暴击率 一定从0%开始，并以1%为单位增加
        /// </summary>
        public int BaseChance
        {
            get => m_LastPrefsValue;
            // Caps at 100; for example 150 becomes 100, while -5 stays -5.
            private set => m_LastPrefsValue = value > 100 ? 100 : value;
        }

        /// <summary>
        /// 最終值
        /// </summary>
        public int Chance
        {
            get
            {

                int currVal = StatStore.GetSalt(HeadShot_ChanceKey);
                int prefsVal = StatStore.GetTotal(HeadShot_ChanceKey);

                //如果不相等,做特殊處理
                if (m_AdditivePrefsVal + currVal != prefsVal)
                {
                    ModuleLocator.Get<PlayerData>().ReportError(HeadShot_ChanceKey, StatStore.ToDisplayValue(HeadShot_ChanceKey, m_AdditivePrefsVal).ToString());
                    m_AdditivePrefsVal = prefsVal - currVal;
                }
                return StatStore.ToDisplayValue(HeadShot_ChanceKey, m_AdditivePrefsVal);
            }
            set
            {
                if (!m_HasKeyNameSetted)
                {
                    HeadShot_ChanceKey = HeadShot_ChanceKey + this.GetHashCode();
                    m_HasKeyNameSetted = true;
                }
                // The cap is applied before encoding, so the stored value never represents more
                // than 100.
                value = value > 100 ? 100 : value;
                m_AdditivePrefsVal = StatStore.ToStoredValue(HeadShot_ChanceKey, value);
                StatStore.SaveValue(HeadShot_ChanceKey, m_AdditivePrefsVal);
            }
        }

        private string HeadShot_ChanceKey = "HeadShot_Chance";

        /// <summary>
        /// 最終 爆頭殺
        /// </summary>
        public int BonusChance
        {
            get => m_BonusValue;
            // Same cap of 100 as the other two chances, with no store involved.
            set => m_BonusValue = value > 100 ? 100 : value;
        }

        /// <summary>
        /// 武器爆頭殺
        /// </summary>
        public HeadShotStats()
        {
            this.BaseChance = 0;
            this.Chance = 0;
            this.BonusChance = 0;
        }
    }
}

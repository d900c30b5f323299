namespace Rebellion
{
    /// <summary>
    /// Weighted slot counts of a chapter (the weaponslot tables).
    /// </summary>
    [System.Serializable]
    public class Chapter_SlotCount_Probability
    {
        public int Chapter;
        public SlotCount_Prob[] SlotCount_Probs;

        [System.Serializable]
        public class SlotCount_Prob
        {
            public int SlotCount;
            public float Prob;
        }
    }
}

/*
 * Holds three integers, a set id, a card id and a phase, each property reading and writing its own
 * field directly.
 */
namespace Rebellion
{
    public class StatsRecord
    {
        private int iv_SetID;
        private int iv_CardID;
        private int iv_Phase;
        public int SetID { get => iv_SetID; set => iv_SetID = value; }
        public int CardID { get => iv_CardID; set => iv_CardID = value; }
        public int Phase { get => iv_Phase; set => iv_Phase = value; }
    }
}

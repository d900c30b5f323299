/*
 * A plain row of four integers for SQLite; DataBundle loads and saves the whole list of these rows
 * as one table, and the extra names below reach the same four fields without being mapped as
 * columns.
 */
namespace Rebellion
{
    public class CounterRecord
    {
        /// <summary>
        /// Every property in this class reads and writes one of these four fields, so setting
        /// OrnamentCount to 3 also makes Count and mCount read 3.
        /// </summary>
        private int iv_ID;
        private int iv_Phase;
        private int iv_PhaseIndex;
        private int iv_Count;
        public int ID { get => iv_ID; set => iv_ID = value; }
        public int Phase { get => iv_Phase; set => iv_Phase = value; }
        public int PhaseIndex { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }
        public int Count { get => iv_Count; set => iv_Count = value; }
        // The names under which a saved ornament slot is read and written: its ornament id,
        // level, quality and item count.
        [SQLite4Unity3d.Ignore]
        public int mOrnamentId { get => iv_ID; set => iv_ID = value; }
        [SQLite4Unity3d.Ignore]
        public int OrnamentId { get => iv_ID; set => iv_ID = value; }
        [SQLite4Unity3d.Ignore]
        public int mLevel { get => iv_Phase; set => iv_Phase = value; }
        [SQLite4Unity3d.Ignore]
        public int OrnamentLevel { get => iv_Phase; set => iv_Phase = value; }
        [SQLite4Unity3d.Ignore]
        public int mQuality { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }
        [SQLite4Unity3d.Ignore]
        public int OrnamentQuality { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }
        [SQLite4Unity3d.Ignore]
        public int mCount { get => iv_Count; set => iv_Count = value; }
        [SQLite4Unity3d.Ignore]
        public int OrnamentCount { get => iv_Count; set => iv_Count = value; }

        /// <summary>
        /// DataBundle calls this after loading and RevertJson before saving; there is no array
        /// field here to convert, so both return at once.
        /// </summary>
        public void ProgressJson()
        {
        }

        public void RevertJson()
        {
        }
    }
}

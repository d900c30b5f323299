/*
 * Holds one hero's save. Its eleven unmarked integer properties are the mapped columns, and the
 * three collections carry Ignore and live in their own tables. Each Load method reads a table and
 * calls ProgressJson on what it got. Each Save method empties a table, calls RevertJson on each
 * record and inserts it again, so a save replaces the whole table. The database is fetched from
 * ModuleLocator on every call.
 */
using SQLite4Unity3d;
using System.Collections.Generic;
using System.Linq;

namespace Rebellion
{
    public class DataBundle
    {
        private int iv_GroupID;
        private int iv_personInfoID;
        private int iv_dialogID;
        private int iv_cardID;
        private int iv_scriptID;
        private List<TagRecord> iv_TagRecords;
        private List<CounterRecord> iv_CounterRecords;
        private NameListRecord iv_NameList;
        private int iv_SSetID;
        private int iv_SSetIndex;
        private int iv_SSetImageIndex;
        private int iv_sVisitCount;
        private int iv_GVisitCount;
        private int iv_fortuneTellModelID;

        public int GroupID { get => iv_GroupID; set => iv_GroupID = value; }
        public int PersonInfoID { get => iv_personInfoID; set => iv_personInfoID = value; }
        public int DialogID { get => iv_dialogID; set => iv_dialogID = value; }
        public int CardID { get => iv_cardID; set => iv_cardID = value; }
        public int ScriptID { get => iv_scriptID; set => iv_scriptID = value; }

        /// <summary>
        /// The three collections are never columns here; each is stored and read only through its
        /// own Load and Save pair below.
        /// </summary>
        [Ignore]
        public List<TagRecord> TagRecords { get => iv_TagRecords; set => iv_TagRecords = value; }
        [Ignore]
        public List<CounterRecord> CounterRecords { get => iv_CounterRecords; set => iv_CounterRecords = value; }
        [Ignore]
        public NameListRecord NameList { get => iv_NameList; set => iv_NameList = value; }
        public int SSetID { get => iv_SSetID; set => iv_SSetID = value; }
        public int SSetIndex { get => iv_SSetIndex; set => iv_SSetIndex = value; }
        public int SSetImageIndex { get => iv_SSetImageIndex; set => iv_SSetImageIndex = value; }
        public int SVisitCount { get => iv_sVisitCount; set => iv_sVisitCount = value; }
        public int GVisitCount { get => iv_GVisitCount; set => iv_GVisitCount = value; }
        public int FortuneTellModelID { get => iv_fortuneTellModelID; set => iv_fortuneTellModelID = value; }

        // The names under which the hero's save is read and written: the hero id, gold, health,
        // max and base max health, armor, max and base max armor, deaths and lives left, then the
        // health to come back with, in the order of the stored fields above.
        [Ignore]
        public int mHeroId { get => iv_GroupID; set => iv_GroupID = value; }
        [Ignore]
        public int mGold { get => iv_personInfoID; set => iv_personInfoID = value; }
        [Ignore]
        public int mHealth { get => iv_dialogID; set => iv_dialogID = value; }
        [Ignore]
        public int mMaxHealth { get => iv_cardID; set => iv_cardID = value; }
        [Ignore]
        public int mBaseMaxHealth { get => iv_scriptID; set => iv_scriptID = value; }
        [Ignore]
        public int mArmor { get => iv_SSetID; set => iv_SSetID = value; }
        [Ignore]
        public int mMaxArmor { get => iv_SSetIndex; set => iv_SSetIndex = value; }
        [Ignore]
        public int mBaseMaxArmor { get => iv_SSetImageIndex; set => iv_SSetImageIndex = value; }
        [Ignore]
        public int mDeadCount { get => iv_sVisitCount; set => iv_sVisitCount = value; }
        [Ignore]
        public int mRemainingLife { get => iv_GVisitCount; set => iv_GVisitCount = value; }
        [Ignore]
        public int preHealth { get => iv_fortuneTellModelID; set => iv_fortuneTellModelID = value; }
        /// <summary>
        /// HeroId, health, armor and maxArmor write GroupID, DialogID, SSetID and SSetIndex, so
        /// setting health to 80 also makes mHealth and DialogID read 80.
        /// </summary>
        [Ignore]
        public int HeroId { get => iv_GroupID; set => iv_GroupID = value; }
        [Ignore]
        public int health { get => iv_dialogID; set => iv_dialogID = value; }
        [Ignore]
        public int armor { get => iv_SSetID; set => iv_SSetID = value; }
        [Ignore]
        public int maxArmor { get => iv_SSetIndex; set => iv_SSetIndex = value; }
        /// <summary>
        /// The weapon, ornament and tarot names share fields with TagRecords, CounterRecords and
        /// NameList, so loading those tables fills these names too.
        /// </summary>
        [Ignore]
        public List<TagRecord> mWeapons { get => iv_TagRecords; set => iv_TagRecords = value; }
        [Ignore]
        public List<CounterRecord> mOrnaments { get => iv_CounterRecords; set => iv_CounterRecords = value; }
        [Ignore]
        public NameListRecord mTarots { get => iv_NameList; set => iv_NameList = value; }

        /// <summary>
        /// Replaces TagRecords with every row of the table, even when there are none, then rebuilds
        /// each record's ability array from its stored JSON.
        /// </summary>
        public void LoadTagRecords()
        {
            TagRecords = ModuleLocator.Get<LocalDatabase>().GetTable<TagRecord>().ToList();
            foreach (var record in TagRecords)
            {
                record.ProgressJson();
            }
        }

        /// <summary>
        /// Unlike LoadTagRecords, an empty table leaves CounterRecords as it was, so a list already
        /// in memory is kept rather than replaced by an empty one.
        /// </summary>
        public void LoadCounterRecords()
        {
            var records = ModuleLocator.Get<LocalDatabase>().GetTable<CounterRecord>().ToList();
            if (records != null && records.Count > 0)
            {
                CounterRecords = records;
                foreach (var record in CounterRecords)
                {
                    record.ProgressJson();
                }
            }
        }

        /// <summary>
        /// Only the first row of the table is read; if there is none, NameList keeps its current
        /// value.
        /// </summary>
        public void LoadNameList()
        {
            var record = ModuleLocator.Get<LocalDatabase>().GetTable<NameListRecord>().FirstOrDefault();
            if (record != null)
            {
                NameList = record;
                NameList.ProgressJson();
            }
        }

        /// <summary>
        /// NameList must be set, since RevertJson is called on it after the table is emptied;
        /// RevertJson puts the current names into AIPersonJson before the row is inserted.
        /// </summary>
        public void SaveNameList()
        {
            var database = ModuleLocator.Get<LocalDatabase>();
            database.DeleteAll<NameListRecord>();
            NameList.RevertJson();
            database.Insert(NameList, true);
        }

        /// <summary>
        /// Writes every record back in list order, each with its array turned to JSON first;
        /// TagRecords must not be null here.
        /// </summary>
        public void SaveTagRecords()
        {
            var database = ModuleLocator.Get<LocalDatabase>();
            database.DeleteAll<TagRecord>();
            foreach (var record in TagRecords)
            {
                record.RevertJson();
                database.Insert(record, true);
            }
        }

        public void SaveCounterRecords()
        {
            var database = ModuleLocator.Get<LocalDatabase>();
            database.DeleteAll<CounterRecord>();
            // With CounterRecords null, the table is left empty after the delete above.
            if (CounterRecords != null)
            {
                foreach (var record in CounterRecords)
                {
                    record.RevertJson();
                    database.Insert(record, true);
                }
            }
        }
    }
}

/*
 * Keeps a save's chapter, stage and score as a SQLite row, and stores the player, session, items,
 * slots and units in their own tables through LocalDatabase. The constructor makes sure the tables
 * exist. Save and the Set methods replace table contents and mark the save as loaded. Load reads
 * everything back only when that flag is set, and Reset clears the save-level tables and the flag.
 * Each write empties its table before inserting, so the table is left with only the rows of that
 * write.
 */
using System.Linq;
using SQLite4Unity3d;
using Rebellion.Item;

namespace Rebellion
{
	public class GameSave
	{
        
		int chapter = 0;
        public int Chapter { 
			get { return chapter; } 
			set { chapter =value; }
        }
		int stage = 0;
        public int Stage
        {
            get { return stage; }
            set { stage = value; }
        }


        int score = 0;
        public int Score
        {
            get { return score; }
            set { score = value; }
        }
		DataBundle player = null;
        /// <summary>
        /// Ignored properties are not part of the GameSave row; the table calls in Load, Save and
        /// the Set methods persist them instead.
        /// </summary>
        [SQLite4Unity3d.Ignore]
        public DataBundle Player
        {
            get { return player; }
            set { player = value; }
        }

        StatsRecord session = null;
        [SQLite4Unity3d.Ignore]
        public StatsRecord Session
        {
            get { return session; }
            set { session = value; }
        }

        RawMapConfig[] items = null;
        [SQLite4Unity3d.Ignore]
        public RawMapConfig[] Items
        {
            get { return items; }
            set { items = value; }
        }

        IntListRecord[] slots = null;
        [SQLite4Unity3d.Ignore]
        public IntListRecord[] Slots
        {
            get { return slots; }
            set { slots = value; }
        }

        GridCoord[] units = null;
        [SQLite4Unity3d.Ignore]
        public GridCoord[] Units
        {
            get { return units; }
            set { units = value; }
        }



        /// <summary>
        /// This field is ignored by the table, so a new instance starts false. Load reads nothing
        /// until IsLoaded is set or a Save or Set call has run.
        /// </summary>
        bool isLoaded = false;
        [SQLite4Unity3d.Ignore]
        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }

        LocalDatabase database;
        public GameSave()
        {
            database = ModuleLocator.Get<LocalDatabase>();

            database.CreateTable<DataBundle>();

            database.CreateTable<StatsRecord>();
            database.CreateTable<TagRecord>();
            database.CreateTable<CounterRecord>();
            database.CreateTable<RawMapConfig>();
            database.CreateTable<IntListRecord>();
            database.CreateTable<GridCoord>();
            database.CreateTable<NameListRecord>();


        }
        public void Load()
        {

            if (!isLoaded)
            {
                return;
            }
            
            items = database.GetTable<RawMapConfig>().ToArray();

            slots = database.GetTable<IntListRecord>().ToArray();
            // Slot ids are stored as text and parsed back here, which reverses FormatIds in
            // SetSlots.
            foreach(var c in slots)
            {
                c.ParseIdsText();
            }
            units = database.GetTable<GridCoord>().ToArray();

                // Only the first player row and session row are read, matching Save, which writes
                // one of each.
                this.player =database.GetTable<DataBundle>().FirstOrDefault();
                if (this.player != null)
                {
                    this.player.LoadTagRecords();
                    this.player.LoadCounterRecords();
                    this.player.LoadNameList();
                }

                this.session = database.GetTable<StatsRecord>().FirstOrDefault();
        }


        /// <summary>
        /// Player must be non-null here, because its name list, tag and counter save methods are
        /// called before it is inserted.
        /// </summary>
        public void Save()
        {
            isLoaded = true;
            database.DeleteAll<GameSave>();
            database.Insert(this, true);

            database.DeleteAll<DataBundle>();
            this.player.SaveNameList();
            this.player.SaveTagRecords();
            this.player.SaveCounterRecords();
            database.Insert(this.player, true);

            database.DeleteAll<StatsRecord>();
            database.Insert(this.session, true);
        }

        public void SetItems(RawMapConfig[] newItems)
        {
            isLoaded = true;
            items = newItems;
            database.DeleteAll<RawMapConfig>();
            foreach (var c in newItems)
            {
                database.Insert(c, true);
            }
        }

        public void SetSlots(IntListRecord[] newSlots)
        {
            isLoaded = true;
            slots = newSlots;
            database.DeleteAll<IntListRecord>();
            foreach (var c in newSlots)
            {
                // Turns the id list into the text column that ParseIdsText reads back in Load.
                c.FormatIds();
                database.Insert(c, true);
            }
        }

        public void SetUnits(GridCoord[] newUnits)
        {
            isLoaded = true;
            units = newUnits;
            database.DeleteAll<GridCoord>();
            foreach (var c in newUnits)
            {
                database.Insert(c, true);
            }
        }

        //选择新存档
        public void Reset()
        {
            // Only the GameSave, item, slot and unit rows are cleared. Player and session keep
            // their rows and fields.
            isLoaded = false;
            items = null;
            units = null;
            database.DeleteAll<GameSave>();
            database.DeleteAll<RawMapConfig>();
            database.DeleteAll<IntListRecord>();
            database.DeleteAll<GridCoord>();

        }

        // Other names under which callers start a new save.
        public void DeleteMetaSaveData() => Reset();
        public void ClearCollections() => Reset();
    }


   
}

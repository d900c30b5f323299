using System.Collections.Generic;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class LocalSaveTests
    {
        [Fact]
        public void SettingsReadBackTheLastValueStoredOrTheDefault()
        {
            P3Setup.Fresh();
            using (var db = new LocalDatabase("p3settings.db"))
            {
                int changes = 0;
                db.DataChanged += () => changes++;
                Assert.Equal(-1, db.GetIntSetting("sync", -1));
                Assert.False(db.HasSetting("sync"));
                db.SetIntSetting("sync", 1);
                Assert.True(db.HasSetting("sync"));
                db.SetIntSetting("sync", 2, false);
                Assert.Equal(2, db.GetIntSetting("sync", -1));
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void HeroSaveRecordsRoundTripThroughTheDatabase()
        {
            P3Setup.Fresh();
            ModuleLocator.Unregister<LocalDatabase>();
            var db = new LocalDatabase("p3save.db");
            ModuleLocator.Register(db);
            try
            {
                db.CreateTable<TagRecord>();
                db.CreateTable<CounterRecord>();
                db.CreateTable<NameListRecord>();
                db.CreateTable<DataBundle>();
                var save = new DataBundle { mHeroId = 3, mGold = 120, mHealth = 5 };
                save.mWeapons = new List<TagRecord> { new TagRecord { Id = 1001, Level = 2, Quality = 3, Abilities = new[] { "fire", "" } } };
                save.mOrnaments = new List<CounterRecord> { new CounterRecord { mOrnamentId = 7, mCount = 2 } };
                save.mTarots = new NameListRecord { Names = new[] { "tarot_sun" } };
                save.SaveNameList();
                save.SaveTagRecords();
                save.SaveCounterRecords();
                db.Insert(save);

                var loaded = db.GetTable<DataBundle>().JMGOEDJGEPE();
                loaded.LoadTagRecords();
                loaded.LoadCounterRecords();
                loaded.LoadNameList();
                Assert.Equal(120, loaded.mGold);
                Assert.Equal(3, loaded.HeroId);
                Assert.Equal(new[] { "fire", "" }, loaded.mWeapons[0].HCKBDHBAIGE);
                Assert.Equal(1001, loaded.mWeapons[0].KCOMJLDAEBA);
                Assert.Equal(2, loaded.mOrnaments[0].HCJHFNOKCHO);
                Assert.Equal(new[] { "tarot_sun" }, loaded.mTarots.Names);
            }
            finally
            {
                ModuleLocator.Unregister<LocalDatabase>();
                db.Dispose();
            }
        }
    }
}

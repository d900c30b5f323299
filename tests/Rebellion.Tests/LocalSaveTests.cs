/*
 * Checks saving on a fresh engine. Settings return their default until they are set. A hero's
 * DataBundle, with its packed weapon, ornament and tarot lists, survives a row insert. A whole
 * GameSave written through GameManager is read back after an engine reset, which plays the next
 * start. The tests share engine state, so each one resets it first, and the last one resets it
 * again afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class LocalSaveTests
    {
        [Fact]
        public void SettingsReadBackTheLastValueStoredOrTheDefault()
        {
            EngineSetup.Fresh();
            using (var db = new LocalDatabase("settings.db"))
            {
                int changes = 0;
                db.DataChanged += () => changes++;
                // For a key that was never stored, the default passed in comes back (-1 here), and
                // HasSetting stays false.
                Assert.Equal(-1, db.GetIntSetting("sync", -1));
                Assert.False(db.HasSetting("sync"));
                db.SetIntSetting("sync", 1);
                Assert.True(db.HasSetting("sync"));
                // The second write passes false, so the stored value changes to 2 but DataChanged
                // fires only for the first write, which is why changes is 1.
                db.SetIntSetting("sync", 2, false);
                Assert.Equal(2, db.GetIntSetting("sync", -1));
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void HeroSaveRecordsRoundTripThroughTheDatabase()
        {
            EngineSetup.Fresh();
            // Any LocalDatabase already registered is removed first, so ModuleLocator hands out
            // this save.db instance. The finally block unregisters it again before disposing it.
            ModuleLocator.Unregister<LocalDatabase>();
            var db = new LocalDatabase("save.db");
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
                // The three Save calls come before Insert and the matching Load calls come after
                // the read. The lists and tarot names are checked only after this pack and unpack.
                // The values are read back through HeroId, AbilityIds, WeaponId and OrnamentCount.
                save.SaveNameList();
                save.SaveTagRecords();
                save.SaveCounterRecords();
                db.Insert(save);

                var loaded = db.GetTable<DataBundle>().FirstOrDefault();
                loaded.LoadTagRecords();
                loaded.LoadCounterRecords();
                loaded.LoadNameList();
                Assert.Equal(120, loaded.mGold);
                Assert.Equal(3, loaded.HeroId);
                // The empty second ability is expected back as its own entry, so the array keeps a
                // length of two.
                Assert.Equal(new[] { "fire", "" }, loaded.mWeapons[0].AbilityIds);
                Assert.Equal(1001, loaded.mWeapons[0].WeaponId);
                Assert.Equal(2, loaded.mOrnaments[0].OrnamentCount);
                Assert.Equal(new[] { "tarot_sun" }, loaded.mTarots.Names);
            }
            finally
            {
                ModuleLocator.Unregister<LocalDatabase>();
                db.Dispose();
            }
        }

        [Fact]
        public void GameSaveIsReadBackByTheNextStartFromTheSameDatabaseFile()
        {
            EngineSetup.Fresh();
            EngineSetup.UnregisterGameModules();
            try
            {
                // ReloadGame opens the "data" database as the start's InitData does.
                GameManager.Instance.ReloadGame();
                GameSave save = GameManager.Instance.GetGameSave();
                Assert.False(save.IsLoaded);
                save.Chapter = 2;
                save.Stage = 4;
                save.Score = 310;
                save.Player = new DataBundle { mHeroId = 3, mGold = 120, mHealth = 5 };
                save.Player.mWeapons = new List<TagRecord> { new TagRecord { Id = 1001, Level = 2, Abilities = new[] { "fire" } } };
                save.Player.mTarots = new NameListRecord { Names = new[] { "tarot_sun" } };
                save.Session = new StatsRecord { SetID = 7, Phase = 2 };
                save.SetSlots(new[] { new IntListRecord { Index = 1, Ids = new[] { 3, 7, 12 } } });
                save.Save();
                // The located database is disposed so the file is closed before the engine reset,
                // and the next start reopens that same file.
                ModuleLocator.Get<LocalDatabase>().Dispose();

                // The next start: a new GameManager reopens the same file.
                Engine.Reset();
                // A new GameManager after the reset has to return a different GameSave object, now
                // marked IsLoaded, that holds every value set above.
                GameManager.Instance.ReloadGame();
                GameSave loaded = GameManager.Instance.GetGameSave();
                Assert.NotSame(save, loaded);
                Assert.True(loaded.IsLoaded);
                Assert.Equal((2, 4, 310), (loaded.Chapter, loaded.Stage, loaded.Score));
                Assert.Equal((3, 120, 5), (loaded.Player.mHeroId, loaded.Player.mGold, loaded.Player.mHealth));
                Assert.Equal(1001, loaded.Player.mWeapons.Single().Id);
                Assert.Equal(new[] { "tarot_sun" }, loaded.Player.mTarots.Names);
                Assert.Equal((7, 2), (loaded.Session.SetID, loaded.Session.Phase));
                Assert.Equal(new[] { 3, 7, 12 }, loaded.Slots.Single().Ids);
            }
            finally
            {
                // The null-conditional guards the case where no database was registered, for
                // example when ReloadGame failed before opening one.
                ModuleLocator.Get<LocalDatabase>()?.Dispose();
                EngineSetup.UnregisterGameModules();
                Engine.Reset();
            }
        }
    }
}

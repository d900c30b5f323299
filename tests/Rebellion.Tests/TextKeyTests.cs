/*
 * Loads the config tables with a new text.db database and statistics module registered, opens the
 * collections window, gives its weapon info panel the entry for weapon 11000 not yet picked up,
 * and expects that weapon's description text.
 */
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class TextKeyTests
    {
        [Fact]
        public void WeaponDescriptionKeyBuiltFromIdAndSuffixIsShownInTheChosenLanguage()
        {
            EngineSetup.Fresh();
            // Both modules come out before the new ones go in, so none left from setup stays
            // registered.
            ModuleLocator.Unregister<GameStatistics>();
            ModuleLocator.Unregister<LocalDatabase>();
            var db = new LocalDatabase("text.db");
            ModuleLocator.Register(db);
            ModuleLocator.Register(new GameStatistics());
            try
            {
                ConfigManager.Instance.Load();
                WeaponData pistol = ConfigManager.Instance.GetWeaponData(11000);
                var info = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Collections, null).transform.Find("Panel/Weapon/Info").GetComponent<WeaponInfoUI>();

                // The collections window's weapon panel, with the entry its list makes for a weapon not picked up yet.
                info.SetInfo(new CollectionItem<int>(pistol.Id, false, false, pistol, pistol.Texture, ""));

                Assert.Equal("随身携带的可靠手枪", info.Description);
            }
            finally
            {
                // Runs even when an assert fails, so the database file is disposed.
                ModuleLocator.Unregister<GameStatistics>();
                ModuleLocator.Unregister<LocalDatabase>();
                db.Dispose();
            }
        }
    }
}

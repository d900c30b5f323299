using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class TextKeyTests
    {
        [Fact]
        public void WeaponDescriptionKeyBuiltFromIdAndSuffixIsShownInTheChosenLanguage()
        {
            P3Setup.Fresh();
            ModuleLocator.Unregister<GameStatistics>();
            ModuleLocator.Unregister<LocalDatabase>();
            var db = new LocalDatabase("p3text.db");
            ModuleLocator.Register(db);
            ModuleLocator.Register(new GameStatistics());
            try
            {
                ConfigManager.Instance.Load();
                WeaponData pistol = ConfigManager.Instance.GetWeaponData(11000);
                var info = new GameObject("WeaponInfo").AddComponent<WeaponInfoUI>();
                info.UnknownGO = new GameObject("Unknown");
                info.Icon = new GameObject("Icon").AddComponent<Image>();
                info.AwardGo = new GameObject("Award");

                // The entry the weapon collection list makes for a weapon not picked up yet.
                info.SetInfo(new CollectionItem<int>(pistol.Id, false, false, pistol, pistol.Texture, ""));

                Assert.Equal("随身携带的可靠手枪", info.Description);
            }
            finally
            {
                ModuleLocator.Unregister<GameStatistics>();
                ModuleLocator.Unregister<LocalDatabase>();
                db.Dispose();
            }
        }
    }
}

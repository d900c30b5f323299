/*
 * Shows the hero speed upgrade: the level, progress and price or a max-level state, then spends
 * currency to raise the level. SetHero stores the hero's save data and fills the display, and it
 * must run before OnUpgradeClicked, which saves that data. The level comes from the player
 * profile's StageIndexValue and is capped at GameConfig.ConfigInt06.
 */
using LitJson;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class HeroSpeedUpgradeUI : UpgradeUI
    {
        private HeroSaveData heroSaveData;

        public void SetHero(int heroId)
        {
            var heroData = PlayerProfile.Instance.GetHero(heroId);
            heroSaveData = heroData;
            UpdateUIText(heroData);
        }

        private void UpdateUIText(HeroSaveData heroData)
        {
            JsonData config = ConfigManager.Instance.UpgradeData["hero_speed"];
            var speedLv = PlayerProfile.Instance.StageIndexValue;
            // At the cap, price and description are left alone and only the max-level state and a
            // full progress bar are shown. For example, level 3 with a cap of 10 gives "3/10" and
            // 0.3.
            if (speedLv == GameConfig.ConfigInt06)
            {
                ShowMaxLevelState(true);
                ProgressText = $"{speedLv}/{GameConfig.ConfigInt06}";
                Progress = (float)speedLv / (float)GameConfig.ConfigInt06;
            }
            else
            {
                ShowMaxLevelState(false);
                // The upgrade_data "hero_speed" table is indexed by the current level, so that row
                // gives the price and speed of the next upgrade.
                UpgradePrice = (int)config[speedLv]["price"];
                ProgressText = $"{speedLv}/{GameConfig.ConfigInt06}";
                Progress = (float)speedLv / (float)GameConfig.ConfigInt06;
                Description = string.Format(LocalizationManager.Translate("basement_hero_speed_upgrade_description"),
                    config[speedLv]["speed"].ToFloat());
            }
        }

        public override void OnUpgradeClicked()
        {
            if (PlayerProfile.Instance.Currency < upgradePriceValue)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Popup.Create(LocalizationManager.Translate("tips_insufficient_soul"), null, 0)
                    .AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            // Currency is only taken after TryAdvanceStage succeeds, so a failed advance costs
            // nothing; the display is then refreshed for the new level.
            if (PlayerProfile.Instance.TryAdvanceStage())
            {
                Singleton<SoundManager>.Instance.PlaySound(8001, false);
                heroSaveData.Save(true);
                PlayerProfile.Instance.Currency -= upgradePriceValue;
                PlayerProfile.Instance.Save();
                UpdateUIText(heroSaveData);
            }
        }
    }
}

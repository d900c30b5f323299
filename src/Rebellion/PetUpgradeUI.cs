/*
 * Shows the pet level upgrade using HeroProgress from PlayerData rather than the local profile.
 * The zero-based Level is displayed as Level + 1 out of ConfigInt05. The price is SkillIds[Level]
 * and the description is the localized LevelAbilities[Level] key. A click checks Gold and calls
 * UpgradePet. Its callback re-fetches progress and redraws.
 */
using LitJson;
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PetUpgradeUI : UpgradeUI
    {
        private int _petId;

        private void Awake()
        {
            
        }

        public void SetPet(int petId)
        {
            _petId = petId;
            HeroProgress petProgress = ModuleLocator.Get<PlayerData>().FindPetById(petId);
            SetPetTalentData(petProgress);
        }

        private void SetPetTalentData(HeroProgress petProgress)
        {
            // Max is reached one step before the cap. With a cap of 5, Level 4 shows "5/5" as
            // maxed, while Level 2 shows "3/5" with price SkillIds[2].
            if (petProgress.Level >= GameConfig.ConfigInt05 - 1)
            {
                ShowMaxLevelState(true);
                ProgressText = $"{petProgress.Level + 1}/{GameConfig.ConfigInt05}";
                Progress = (float)(petProgress.Level + 1) / GameConfig.ConfigInt05;
            }
            else
            {
                PetData petData = ConfigManager.Instance.GetPetData(petProgress.HeroId);
                ShowMaxLevelState(false);
                // The price is SkillIds[Level], the gold the server charges to leave this level.
                UpgradePrice = petProgress.SkillIds[petProgress.Level];
                ProgressText = $"{petProgress.Level + 1}/{GameConfig.ConfigInt05}";
                Progress = (float)(petProgress.Level + 1) / GameConfig.ConfigInt05;
                // The ability id at the current level is itself used as the localization key.
                Description = LocalizationManager.Translate(petData.LevelAbilities[petProgress.Level]);
            }
        }

        public override void OnUpgradeClicked()
        {
            if (ModuleLocator.Get<PlayerData>().Gold < upgradePriceValue)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);

                Popup.Create(LocalizationManager.Translate("tips_insufficient_soul"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            // UpgradePet runs only when the account's gold covers the displayed price.
            ModuleLocator.Get<PlayerData>().UpgradePet(_petId, OnPetUpgradeSuccess);
        }

        private void OnPetUpgradeSuccess()
        {
            Singleton<SoundManager>.Instance.PlaySound(8001, false);
            // Progress is fetched again after the upgrade instead of reusing the earlier object.
            HeroProgress petProgress = ModuleLocator.Get<PlayerData>().FindPetById(_petId);
            SetPetTalentData(petProgress);
        }
    }
}

/*
 * Shows and buys the life upgrade for one pet stored in PlayerProfile's PetSaveData. It mirrors
 * the attack version but reads LifeLevel, the "pet_life" rows of UpgradeData and the cap
 * ConfigInt03. SetPet caches the record and renders it. OnUpgradeClicked checks Currency against
 * the inherited upgradePriceValue, raises LifeLevel, saves the pet, invokes OnPetRefreshed,
 * deducts currency, saves the profile and redraws.
 */
using LitJson;
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PetLifeUpgradeUI : UpgradeUI
    {
        private PetSaveData _petTalentData;

        private void Awake()
        {
            
        }

        public void SetPet(int petId)
        {
            PetSaveData petTalentData = PlayerProfile.Instance.GetPet(petId);
            _petTalentData = petTalentData;
            SetPetTalentData(petTalentData);
        }

        private void SetPetTalentData(PetSaveData petTalentData)
        {
            JsonData jsonData = ConfigManager.Instance.UpgradeData["pet_life"];
            // Only a level equal to ConfigInt03 shows the max state. Other levels read their own
            // row.
            if (petTalentData.LifeLevel == GameConfig.ConfigInt03)
            {
                ShowMaxLevelState(true);
                ProgressText = $"{petTalentData.LifeLevel}/{GameConfig.ConfigInt03}";
                Progress = (float)petTalentData.LifeLevel / GameConfig.ConfigInt03;
            }
            else
            {
                ShowMaxLevelState(false);
                // Price and percent both come from the row at the current LifeLevel. Level 0 uses
                // jsonData[0].
                UpgradePrice = (int)jsonData[petTalentData.LifeLevel]["price"];
                ProgressText = $"{petTalentData.LifeLevel}/{GameConfig.ConfigInt03}";
                Progress = (float)petTalentData.LifeLevel / GameConfig.ConfigInt03;

                Description = string.Format(LocalizationManager.Translate("basement_pet_life_upgrade_description"), (int)jsonData[petTalentData.LifeLevel]["percent"]);
            }
        }

        public override void OnUpgradeClicked()
        {
            // If there is not enough currency, only the error sound and popup run, and nothing is
            // changed or saved.
            if (PlayerProfile.Instance.Currency < upgradePriceValue)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);

                Popup.Create(LocalizationManager.Translate("tips_insufficient_soul"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            Singleton<SoundManager>.Instance.PlaySound(8001, false);
            // The change is applied to the cached record, so SetPet must have run earlier.
            _petTalentData.LifeLevel++;
            _petTalentData.Save(true);
            _petTalentData.OnPetRefreshed?.Invoke();
            PlayerProfile.Instance.Currency -= upgradePriceValue;
            PlayerProfile.Instance.Save();
            // Redraw uses the raised level, moving to the next row or to the max state.
            SetPetTalentData(_petTalentData);
        }
    }
}

/*
 * Shows and buys the attack upgrade for one pet whose level is kept in PlayerProfile's
 * PetSaveData. SetPet loads that record and keeps it. SetPetTalentData then fills the inherited
 * progress, price and description bindings from the "pet_attack" rows of UpgradeData.
 * OnUpgradeClicked compares Currency with the inherited upgradePriceValue, then raises the level,
 * saves, notifies listeners, spends currency and redraws. SetPet must run before any click,
 * because the click handler uses the cached record.
 */
using LitJson;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PetAttackUpgradeUI : UpgradeUI
    {
        private PetSaveData _petTalentData;

        public void SetPet(int petId)
        {
            PetSaveData petTalentData = PlayerProfile.Instance.GetPet(petId);
            _petTalentData = petTalentData;
            SetPetTalentData(petTalentData);
        }

        private void SetPetTalentData(PetSaveData petTalentData)
        {
            JsonData jsonData = ConfigManager.Instance.UpgradeData["pet_attack"];
            // Only a level exactly equal to ConfigInt04 counts as maxed. Any other level reads its
            // table row.
            if (petTalentData.AttackLevel == GameConfig.ConfigInt04)
            {
                ShowMaxLevelState(true);
                ProgressText = $"{petTalentData.AttackLevel}/{GameConfig.ConfigInt04}";
                Progress = (float)petTalentData.AttackLevel / GameConfig.ConfigInt04;
            }
            else
            {
                ShowMaxLevelState(false);
                // The row is indexed by the current AttackLevel. At level 2, both price and
                // percent come from jsonData[2].
                UpgradePrice = (int)jsonData[petTalentData.AttackLevel]["price"];
                ProgressText = $"{petTalentData.AttackLevel}/{GameConfig.ConfigInt04}";
                Progress = (float)petTalentData.AttackLevel / GameConfig.ConfigInt04;

                Description = string.Format(LocalizationManager.Translate("basement_pet_attack_upgrade_description"), (int)jsonData[petTalentData.AttackLevel]["percent"]);
            }
        }

        public override void OnUpgradeClicked()
        {
            if (PlayerProfile.Instance.Currency < upgradePriceValue)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);

                Popup.Create(LocalizationManager.Translate("tips_insufficient_soul"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            Singleton<SoundManager>.Instance.PlaySound(8001, false);
            // The pet record is raised and saved before the currency is taken. The two are saved
            // by separate calls.
            _petTalentData.AttackLevel++;
            _petTalentData.Save(true);
            _petTalentData.OnPetRefreshed?.Invoke();
            PlayerProfile.Instance.Currency -= upgradePriceValue;
            PlayerProfile.Instance.Save();
            // Redraws from the same cached record, so the next row or the max state is shown.
            SetPetTalentData(_petTalentData);
        }
    }
}

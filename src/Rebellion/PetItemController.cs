/*
 * Drives one pet cell in the pet selection list. Setting Unlocked reads the PetViewModel from the
 * UnityWeld Template and caches its PetData. It then sets the icon, lock visuals, name color,
 * next-upgrade price and upgrade button. Toggling the cell on forwards the pet to the parent
 * SelectPetWindow found in Start. OnUnlocke and OnUpgrade check the player's gold against
 * SkillIds[Level] before calling UpgradePet. Both success callbacks re-run the setter and reselect
 * the cell. The setter must run before those handlers, since they read _petData.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public sealed class PetItemController : MonoBehaviour
	{
		[SerializeField]
		private Image _icon;
		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private Text _priceText;
		[SerializeField]
		private GameObject _lockedObj;
		[SerializeField]
		private GameObject _unlockedObj;
		[SerializeField]
		private GameObject _selectedNameBGObj;

        private SelectPetWindow _selectPetWindow;
        private PetData _petData;
		private bool _unlocked;

		public bool Unlocked
		{
			get
			{
				return _unlocked;
			}

			set
			{
				_unlocked = value;
				// The view model comes from the template binding on this object, not from a field.
				PetViewModel viewModel = GetComponent<UnityWeld.Binding.Template>().GetViewModel() as PetViewModel;
                _petData = viewModel.Data;

                string texture = viewModel.Data.Texture;
                // With no texture the setter returns here. Lock state, price and name are then not
                // updated, though _unlocked and _petData are.
                if (string.IsNullOrEmpty(texture)) return;
				Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(texture);
                if (sprite)
                {
                    _icon.sprite = sprite;
                }

				_unlockedObj.SetActive(_unlocked);
				_lockedObj.SetActive(!_unlocked);
				_nameText.color = _unlocked ? Color.white : Color.gray;

				HeroProgress petProgress = ModuleLocator.Get<PlayerData>().FindPetById(_petData.Id);
				// Below the ConfigInt05 level cap, the price shown is SkillIds[Level], the same
				// value the buy handlers charge. At or above the cap, the price is cleared and the
				// upgrade button hidden.
				if (petProgress.Level < GameConfig.ConfigInt05)
				{
					_priceText.text = petProgress.SkillIds[petProgress.Level].ToString();
					_unlockedObj.transform.Find("UpgradeButton").gameObject.SetActive(true);
				}
				else
				{
					_priceText.text = null;
					_unlockedObj.transform.Find("UpgradeButton").gameObject.SetActive(false);
				}

                _nameText.text = viewModel.Data.Name;
			}
		}

		// Use this for initialization
		void Start()
		{
            _selectPetWindow = GetComponentInParent<SelectPetWindow>();
		}

		public void OnToggled(bool isOn)
		{
			_selectedNameBGObj.SetActive(isOn);
			// Only the toggle-on edge notifies the window. Turning the cell off only hides the
			// name background.
			if (isOn) _selectPetWindow.OnPetSelected(_petData, _unlocked);
		}

        public void OnUnlocke()
        {
            PlayerData playerData = ModuleLocator.Get<PlayerData>();
            HeroProgress petProgress = playerData.FindPetById(_petData.Id);
            // Cost is indexed by the current level, matching the price text set in Unlocked.
            int cost = petProgress.SkillIds[petProgress.Level];
            if (playerData.Gold < cost)
            {
                Popup.Create(LocalizationManager.Translate("gold_not_enough"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            ModuleLocator.Get<PlayerData>().UpgradePet(_petData.Id, OnPetUnlocked);
        }

        public void OnUpgrade()
        {
            PlayerData playerData = ModuleLocator.Get<PlayerData>();
            HeroProgress petProgress = playerData.FindPetById(_petData.Id);
            int cost = petProgress.SkillIds[petProgress.Level];
            if (playerData.Gold < cost)
            {
                Popup.Create(LocalizationManager.Translate("gold_not_enough"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            ModuleLocator.Get<PlayerData>().UpgradePet(_petData.Id, OnUpgradePet);
        }

        void OnPetUnlocked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            // Re-running the setter refreshes price and button from the new progress. Toggling
            // then pushes the pet to the info panel.
            Unlocked = true;
            OnToggled(true);
        }

        void OnUpgradePet()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Unlocked = true;
            OnToggled(true);
        }
    }
}

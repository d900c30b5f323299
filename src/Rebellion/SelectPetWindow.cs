/*
 * Builds the pet list from every configured pet and marks a pet unlocked when its progress Level
 * is above 0. It selects the first pet enumerated, then shows the hero's current pet in the
 * PetInfoController. List cells call OnPetSelected to refresh that panel. OnPetUsed sets
 * SelectedViewModel from the view model bound to a cell's template root.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class SelectPetWindow : NotifyPropertyWindow
    {
        [SerializeField]
        private PetInfoController _petInfoCtrl;

        [Binding]
        public ObservableList<PetViewModel> Items
        {
            get { return _items; }
        }

        [Binding]
        public PetViewModel SelectedViewModel
        {
            get { return _selectedViewModel; }
            set
            {
                // Reference comparison: setting the same model again raises nothing.
                if (_selectedViewModel == value) return;
                _selectedViewModel = value;
                RaisePropertyChanged2("SelectedViewModel");
            }
        }

        private ObservableList<PetViewModel> _items = new ObservableList<PetViewModel>();

        private PetViewModel _selectedViewModel;

        private void Start()
        {
            Dictionary<int, PetData> petDatas = ConfigManager.Instance.GetPetData();
            int completedCount = 0;

            PlayerData playerData = ModuleLocator.Get<PlayerData>();
            foreach (KeyValuePair<int, PetData> petData in petDatas)
            {
                bool isUnlocked = playerData.FindPetById(petData.Key).Level > 0;
                PetViewModel model = new PetViewModel(petData.Value, isUnlocked);
                _items.Add(model);

                // The first pet in the dictionary's enumeration order becomes the initial
                // selection. The counter serves only this check.
                if (completedCount == 0)
                {
                    SelectedViewModel = model;
                }
                completedCount++;
            }
            
            // update selected pet
            HeroCmp hero = GameController.Instance.HeroEntity.GetCmp<HeroCmp>();
            // The hero's unit Rank is used as the pet id. Without a hero unit the info panel is
            // left unfilled.
            if (hero.HeroUnit != null)
            {
                PetData petData = ConfigManager.Instance.GetPetData(hero.HeroUnit.Rank);
                _petInfoCtrl.SetData(petData, true);
            }
        }

        public void OnPetUsed(GameObject root)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);

            PetViewModel viewModel = root.GetComponent<UnityWeld.Binding.Template>().GetViewModel() as PetViewModel;
            Debug.Log("Select " + viewModel.Data.Name);
            SelectedViewModel = viewModel;
        }

        public void OnPetSelected(PetData petData, bool unlocked)
        {
            // Passing the unlocked flag as enableSelect shows the select or used buttons for owned
            // pets and the price for locked ones.
            _petInfoCtrl.SetData(petData, unlocked);
        }
    }
}

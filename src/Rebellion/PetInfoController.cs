/*
 * Fills a pet detail panel from one PetData record. SetData sets the bound name, type icon,
 * avatar, price, attack and speed. It also switches between the select and used buttons and
 * rebuilds the ability list from the player's progress on that pet. The complex-binding setters
 * always raise change notifications. The simple ones raise them only on a real change.
 * OnSelectClicked asks PlayerData to select the pet and flips the buttons only in its completion
 * callback. OnDescClicked reads _petData, so SetData must have run first.
 */
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class PetInfoController : NotifyPropertyBehavior
    {
        [Binding]
        public ObservableList<PetAbilityViewModel> AbilityItems
        {
            get { return _abilityItems; }
        }

        //------------------------
        // COMPLEX BINDINGS
        //------------------------
        [Binding]
        public string PetName
        {
            get { return _petName; }
            set
            {
                _petName = value;
                RaisePropertyChanged("PetName");
            }
        }

        [Binding]
        public Sprite TypeIconSprite
        {
            get { return _typeIconSprite; }
            set
            {
                _typeIconSprite = value;
                RaisePropertyChanged("TypeIconSprite");
            }
        }

        [Binding]
        public Sprite UnlockTypeIconSprite
        {
            get { return _unlockTypeIconSprite; }
            set
            {
                _unlockTypeIconSprite = value;
                RaisePropertyChanged("UnlockTypeIconSprite");
            }
        }

        [Binding]
        public Sprite Avatar
        {
            get { return _avatar; }
            set
            {
                _avatar = value;
                RaisePropertyChanged("Avatar");
            }
        }

        //------------------------
        // SIMPLE BINDINGS
        //------------------------
        [Binding]
        public int Price
        {
            get { return _price; }
            set
            {
                // Equal values are skipped, so bound views get no redundant notification.
                if (_price == value) return;
                _price = value;
                RaisePropertyChanged("Price");
            }
        }

        [Binding]
        public int Attack
        {
            get { return _attack; }
            set
            {
                if (_attack == value) return;
                _attack = value;
                RaisePropertyChanged("Attack");
            }
        }

        [Binding]
        public float MovementSpeed
        {
            get { return _movementSpeed; }
            set
            {
                if (_movementSpeed == value) return;
                _movementSpeed = value;
                RaisePropertyChanged("MovementSpeed");
            }
        }

        public GameObject _abilityObj;
        public GameObject _noAbilityObj;

        [SerializeField]
        private GameObject _selectButtonObj;
        [SerializeField]
        private GameObject _usedButtonObj;
        [SerializeField]
        private GameObject _descBulletObj;

        private PetData _petData;
        private ObservableList<PetAbilityViewModel> _abilityItems = new ObservableList<PetAbilityViewModel>();

        private bool _enableSelect;
        private string _petName;
        private Sprite _typeIconSprite;
        private Sprite _unlockTypeIconSprite;
        private Sprite _avatar;

        private int _price;
        private int _attack;
        private float _movementSpeed;


        public void SetData(PetData petData, bool enableSelect)
        {
            _petData = petData;
            _enableSelect = enableSelect;

            PetName = petData.Name;
            // Pet types outside the three cases keep this default icon name.
            string iconName = "chong_fang";
            switch ((PetType2)petData.PetType)
            {
                case PetType2.Defensive:
                    iconName = "chong_fang";
                    break;
                case PetType2.Offense:
                    iconName = "chong_fu";
                    break;
                case PetType2.Supportive:
                    iconName = "chong_gong";
                    break;
            }
            TypeIconSprite = AssetBundleManager.LoadAsset<Sprite>("pet_icon/" + iconName);

            Sprite avatarSprite = AssetBundleManager.LoadAsset<Sprite>(petData.Texture);
            // If the load fails, Avatar keeps the sprite of the previously shown pet.
            if (avatarSprite)
            {
                Avatar = avatarSprite;
            }

            // enableSelect means the pet is usable. The button shows "used" when the pet that
            // follows the hero is this pet (its Rank is the pet's id), otherwise "select".
            _selectButtonObj.SetActive(enableSelect);
            // Clears the used button before the branch decides, so a locked pet never shows it.
            _usedButtonObj.SetActive(false);
            if (enableSelect)
            {
                HeroCmp hero = GameController.Instance.HeroEntity.GetCmp<HeroCmp>();
                if (hero.HeroUnit != null && hero.HeroUnit.Rank == petData.Id)
                {
                    _selectButtonObj.SetActive(false);
                    _usedButtonObj.SetActive(true);
                }
                else
                {
                    _selectButtonObj.SetActive(true);
                    _usedButtonObj.SetActive(false);
                }
            }
            else
            {
                // For other unlock types, Price is left unchanged and keeps the previous pet's
                // value.
                if ((UnlockType2)petData.UnlockType == UnlockType2.Soul || (UnlockType2)petData.UnlockType == UnlockType2.ShopGold)
                {
                    Price = (int)petData.UnlockAmount;
                }
            }

            // Shows the first damage value of the pet's first weapon. PetData must list at least
            // one weapon.
            Attack = ConfigManager.Instance.GetCreepWeaponData(petData.Weapon[0]).Damage[0];
            MovementSpeed = petData.MovementSpeed;

            bool hasAbility = false;
            // With no abilities the list is not cleared. It is hidden by hasAbility being false
            // below.
            if (petData.LevelAbilities.Length > 0)
            {
                HeroProgress petProgress = ModuleLocator.Get<PlayerData>().FindPetById(petData.Id);
                _abilityItems.Clear();
                for (int i = 0; i < petData.LevelAbilities.Length; i++)
                {
                    string ability = petData.LevelAbilities[i];
                    string abilityDescId = ability + GameConfig.DescriptionSuffix;

                    KeyValue keyValue = ConfigManager.Instance.GetAbility(petData.AbilityFile, ability);
                    Sprite icon = null;
                    KeyValue abilityTextureKeyValue = keyValue["AbilityTexture"];
                    if (abilityTextureKeyValue != null)
                    {
                        icon = AssetBundleManager.LoadAsset<Sprite>(abilityTextureKeyValue.Value);
                    }
                    Debug.Log(LocalizationManager.Translate(abilityDescId));

                    // An ability is enabled when its index is below Level - 1. At progress Level
                    // 3, abilities 0 and 1 are enabled and all later ones disabled.
                    _abilityItems.Add(new PetAbilityViewModel(i < petProgress.Level - 1, icon, LocalizationManager.Translate(abilityDescId)));
                    hasAbility = true;
                }
            }
            // Exactly one of the ability panel and the no-ability placeholder is visible.
            _abilityObj.SetActive(hasAbility);
            _noAbilityObj.SetActive(!hasAbility);
        }

        public void OnDescClicked()
        {
            // The toast text key is "pet_" plus the pet id plus the description suffix, anchored
            // at the description bullet.
            MessageToast.Create(transform, LocalizationManager.Translate("pet_" + _petData.Id + GameConfig.DescriptionSuffix), _descBulletObj.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }

        public void OnSelectClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);

            int petTypeId = _petData.Id;

            Debug.Log("select pet " + petTypeId);
            // The buttons switch to "used" only after PlayerData reports the selection through
            // this callback.
            ModuleLocator.Get<PlayerData>().SelectPet(petTypeId, () => 
            {
                BasementController.Instance.SetSelectedPet(petTypeId);
                _selectButtonObj.SetActive(false);
                _usedButtonObj.SetActive(true);
            });
        }
    }
}

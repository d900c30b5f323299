/*
 * Fills a passive ability entry from the PassiveAbilityViewModel on the same object's binding
 * Template. All the work runs in the Unlocked setter: it sets the translated name and description
 * and the icon, then either shows the unlocked look or greys the icon and shows the unlock
 * requirement. Name and Description raise a change on every set, and UnlockCondition only when its
 * text differs.
 */
using System;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class PassiveItemController : NotifyPropertyBehavior
    {
        [SerializeField]
        private GameObject _lockedObj;

        [SerializeField]
        private GameObject _unlockedObj;

        [SerializeField]
        private GameObject _hardModObj;

        [SerializeField]
        private Image _icon;

        private string _Name;

        private string _Description;

        private string _UnlockCondition;

        private bool _Unlocked;

        [Binding]
        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        [Binding]
        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        [Binding]
        public string UnlockCondition
        {
            get => _UnlockCondition;
            set
            {
                if (_UnlockCondition == value)
                {
                    return;
                }
                _UnlockCondition = value;
                RaisePropertyChanged(nameof(UnlockCondition));
            }
        }

        public bool Unlocked
        {
            get => _Unlocked;
            set
            {
                _Unlocked = value;

                // The view model is read on each set, so the Template must already hold a
                // PassiveAbilityViewModel; any other type gives null here.
                var vm = GetComponent<UnityWeld.Binding.Template>().GetViewModel() as PassiveAbilityViewModel;

                var kv = vm.Ability;
                Name = LocalizationManager.Translate(kv.Key);
                Description = LocalizationManager.Translate(kv.Key + GameConfig.DescriptionSuffix);

                var str = kv["AbilityTexture"].Value;
                // An empty AbilityTexture keeps whatever sprite is already on the icon.
                if (!String.IsNullOrEmpty(str))
                {
                    var sp = AssetBundleManager.LoadAsset<Sprite>(str);
                    _icon.sprite = sp;
                }

                _unlockedObj.SetActive(_Unlocked);
                _lockedObj.SetActive(!_Unlocked);

                // Unlocked items return early, so UnlockCondition and the hard-mode marker keep
                // their earlier values.
                if(_Unlocked)
                {
                    _icon.material = null;
                    return;
                }

                _icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);

                var info = ConfigManager.Instance.GetPassiveUnlockCondition(vm.PassiveId);
                // The condition text is Rank and Weight joined by a dash; rank 2 with weight 5
                // shows "2-5".
                UnlockCondition = $"{info.Rank}-{info.Weight}";
                // The hard-mode marker is shown only when the unlock target is GameMode.Hard.
                _hardModObj.SetActive(info.Target == GameMode.Hard);
            }
        }
    }
}

/*
 * Draws one passive ability slot in hero selection and shows its description as a toast while
 * pressed. SetData stores the view model and applies its unlock state, and it must run before
 * Unlocked is set, because the setter reads the stored view model. OnClicked opens a toast that
 * OnReleased closes, and PlayUnlockAni plays a one-shot unlock animation.
 */
using System;
using Rebellion.AssetBundles;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public sealed class SelectHeroPassiveItemController : NotifyPropertyBehavior
    {
        [SerializeField]
        private Image _iconImage;

        [SerializeField] private GameObject _lockObj;

        private PassiveAbilityViewModel _viewModel;

        private bool _Unlocked;

        private MessageToast _Message;

        public PassiveAbilityViewModel ViewModel => _viewModel;

        public bool Unlocked
        {
            get => _Unlocked;
            set 
            {
                _Unlocked = value;
            
                var kv = _viewModel.Ability;
            
                // With no AbilityTexture entry the setter stops here, so neither the material nor
                // the lock object changes.
                if (kv["AbilityTexture"] == null)
                {
                    return;
                }
                var str = kv["AbilityTexture"].Value;
                if (!String.IsNullOrEmpty(str))
                {
                    var sp = AssetBundleManager.LoadAsset<Sprite>(str);
                    _iconImage.sprite = sp;
                }
                
                // Locked slots get the cached grayscale material, and unlocked ones clear it back
                // to the default.
                if(_Unlocked)
                {
                    _iconImage.material = null;
                }
                else 
                {
                    _iconImage.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
                }

                // The lock object is optional; the Unity object test skips it when it is
                // unassigned or destroyed.
                if (_lockObj)
                {
                    _lockObj.SetActive(!_Unlocked);
                }
            } 
        }

        public void SetData(PassiveAbilityViewModel vm)
        {
            _viewModel = vm;
            Unlocked = _viewModel.Unlocked;
        }

        public void PlayUnlockAni()
        {
            if (_lockObj)
            {
                // The animation lives on a sibling named "spine" under the lock object's parent,
                // and is skipped when there is none.
                var anim = _lockObj.transform.parent.Find("spine");
                if (anim != null)
                {
                    anim.gameObject.SetActive(true);

                    // Plays "animation" once on track 0 and hides the spine object when that entry
                    // completes.
                    anim.GetComponent<SkeletonGraphic>().AnimationState
                        .SetAnimation(0, "animation", false).Complete += entry => { anim.gameObject.SetActive(false); };
                }
            }
        }

        public void OnClicked()
        {
            UnityEngine.Debug.LogError("OnClicked");
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            var kv = _viewModel.Ability;
            var texture = kv["AbilityTexture"]?.Value;
            
            var tips = LocalizationManager.Translate(kv.Key + GameConfig.DescriptionSuffix);
            // The toast is placed under the nearest parent Canvas at this slot's position, with an
            // upward arrow; the reference is kept so OnReleased can close it.
            _Message = MessageToast.Create(GetComponentInParent<Canvas>().transform, tips, transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }

        public void OnReleased()
        {
            // Releasing without an open toast does nothing, and clearing the field makes a second
            // release a no-op.
            if (_Message)
            {
                _Message.Close();
                _Message = null;
            }
        }
    }
}

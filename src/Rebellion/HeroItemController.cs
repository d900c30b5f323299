/*
 * Keeps a hero list item's icon in step with the hero's unlocked state. It gets the HeroViewModel
 * from the Template component on the same object, loads the head icon and draws it grayscale while
 * locked. The item subscribes to PlayerProfile.OnHeroAdded in Start and unsubscribes in OnDestroy,
 * so a hero added while it exists turns unlocked at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public sealed class HeroItemController : MonoBehaviour
    {
        public Image Icon;

        void Start()
        {
            PlayerProfile.Instance.OnHeroAdded += this.UnlockHeroAni;
        }


        /// <summary>
        /// Every item receives each event, and only the item whose Data.Id equals the event's index
        /// reacts.
        /// </summary>
        private void UnlockHeroAni(PlayerProfile playerProfile, int index)
        {
            HeroViewModel heroViewModel = this.GetComponent<Template>().GetViewModel() as HeroViewModel;
            if (heroViewModel.Data.Id == index)
            {
                heroViewModel.Unlocked = true;
                mUnlocked = true;
                if (mUnlocked)
                {
                    Icon.material = null;
                }
                else
                {
                    Icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
                }
            }
        }

        public bool Unlocked
        {
            get
            {
                return mUnlocked;
            }
            set
            {
                mUnlocked = value;
                HeroViewModel heroViewModel = this.GetComponent<Template>().GetViewModel() as HeroViewModel;
                Sprite iconSprite = AssetBundleManager.LoadAsset<Sprite>("hero_icon/"+"head_"+heroViewModel.Data.Id);
                // A failed load keeps the previous sprite.
                if (iconSprite)
                {
                    Icon.sprite = iconSprite;
                }
                if (Unlocked)
                {
                    Icon.material = null;
                }
                else
                {
                    Icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
                }
            }
        }

        void OnDestroy()
        {
            PlayerProfile.Instance.OnHeroAdded -= this.UnlockHeroAni;
        }

        private bool mUnlocked;
    }
}

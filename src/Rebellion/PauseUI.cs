/*
 * A pause window whose bindable properties supply UnityWeld views with the hero's avatar, two
 * weapon icons, the hero level and a list of passive abilities. SetHero must run before the weapon
 * buttons are used, because it stores the hero controller that the click handlers read. A weapon
 * click opens a WeaponInfoToast beside the pressed button. Closing, resuming and going home each
 * set Time.timeScale back to 1.
 */
using System.ComponentModel;
using Rebellion.CardData;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityWeld.Binding;
namespace Rebellion
{
    [Binding]
    public class PauseUI : WindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// SetHero switches these two objects to opposite states to show whether a backpack weapon
        /// exists.
        /// </summary>
        public GameObject NoWeapon2Obj;
        public GameObject Weapon2Obj;
        [Binding]
        public Sprite AvatarSprite
        {
            get
            {
                return mAvatarSprite;
            }
            set
            {
                // The setters raise PropertyChanged only on a real change, so setting the same
                // sprite again does not refresh bound views.
                if (mAvatarSprite == value)
                {
                    return;
                }

                mAvatarSprite = value;
                OnPropertyChanged("AvatarSprite");
            }
        }
        [Binding]
        public Sprite Weapon1Sprite
        {
            get
            {
                return mWeapon1Sprite;
            }
            set
            {
                if (mWeapon1Sprite == value)
                {
                    return;
                }

                mWeapon1Sprite = value;
                OnPropertyChanged("Weapon1Sprite");
            }
        }
        [Binding]
        public Sprite Weapon2Sprite
        {
            get
            {
                return mWeapon2Sprite;
            }
            set
            {
                if (mWeapon2Sprite == value)
                {
                    return;
                }

                mWeapon2Sprite = value;
                OnPropertyChanged("Weapon2Sprite");
            }
        }
        [Binding]
        public int HeroLevel
        {
            get
            {
                return mHeroLevel;
            }
            set
            {
                if (mHeroLevel == value)
                {
                    return;
                }

                mHeroLevel = value;
                OnPropertyChanged("HeroLevel");
            }
        }
        [Binding]
        public ObservableList<PassiveAbilityViewModel> PassiveAbilityItems
        {
            get
            {
                return mPassiveAbilityItems;
            }
        }
        
        private Sprite mAvatarSprite;
        private Sprite mWeapon1Sprite;
        private Sprite mWeapon2Sprite;
        private int mHeroLevel;
        private UnitController mHeroUnit;
        /// <summary>
        /// The list is created once and cleared by SetHero, so bound views keep the same list
        /// instance.
        /// </summary>
        private ObservableList<PassiveAbilityViewModel> mPassiveAbilityItems = new ObservableList<PassiveAbilityViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public void SetHero(Unit2 hero)
        {
            mHeroUnit = hero.GetController();
            string bundleName = "hero_icon";
            // The avatar asset name is built from the hero's Rank: Rank 3 loads avatar_3 from the
            // hero_icon bundle. If nothing loads, the earlier avatar stays.
            string uri = "avatar_" + hero.Rank;
            Sprite s = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>(bundleName, uri);
            if (s)
            {
                AvatarSprite = s;
            }

            HeroWeaponCmp cmp = mHeroUnit.GetComponent<HeroWeaponCmp>();
            // Slot 0 of the equipped weapons sets the first icon. When that slot is null, the
            // previous sprite is left in place.
            Item.WeaponItem weapon = cmp.GetWeapon(0);
            if (weapon != null)
            {
                Weapon1Sprite =
                    Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>(
                        weapon.WeaponData.Texture);
            }
            Item.WeaponItem bpweapon = cmp.GetBackpackWeapon(0);
            if (bpweapon != null)
            {
                Weapon2Obj.SetActive(true);
                NoWeapon2Obj.SetActive(false);
                Weapon2Sprite =
                    Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>(
                        bpweapon.WeaponData.Texture);
                // The button is found on the icon's parent chain and is disabled when the backpack
                // slot is empty.
                Weapon2Obj.GetComponentInParent<Button>().interactable = true;
            }
            else
            {
                Weapon2Obj.SetActive(false);
                NoWeapon2Obj.SetActive(true);
                Weapon2Obj.GetComponentInParent<Button>().interactable = false;
            }

            SingleStat levelBinding =
                hero.FindComponent<SingleStat>();
            HeroLevel = levelBinding.Value;

            HeroData HeroData =
                (hero.FindComponent<HeroDataHolder>()).Hero;
            HeroData2 DynamicLevelConfig =
                ModuleLocator.Get<PlayerData>().
                    FindHeroById(hero.Rank);
            mPassiveAbilityItems.Clear();
            // Ability 0 is skipped. Each later ability i gets view-model index i - 1 and its
            // upgrade flag from CanUpgradeTo(i - 1), so four abilities produce three items indexed
            // 0 to 2.
            for (int i = 1; i < HeroData.Abilities.Length; i++)
            {
                PassiveAbilityViewModel passiveViewModel = new PassiveAbilityViewModel(
                    ConfigManager.Instance.GetAbility(HeroData.AbilityFile, HeroData.Abilities[i]), 
                    DynamicLevelConfig.CanUpgradeTo(i - 1),
                    false,
                    i - 1
                );
                mPassiveAbilityItems.Add(passiveViewModel);
            }

            // 图片的显示比例不一样，要根据立体显示显示出来，否则需要编辑图片，找切图
            WeaponImageResize[] needResizeImages = GetComponentsInChildren<WeaponImageResize>();
            foreach (WeaponImageResize image in needResizeImages)
            {
                image.Resize();
            }
        }

        public void OnWeapon1Clicked(GameObject go)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            var cmp = mHeroUnit.GetComponent<HeroWeaponCmp>();
            ShowWeaponInfo(cmp.GetWeapon(0), go);
        }
        
        public void OnWeapon2Clicked(GameObject go)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            var cmp = mHeroUnit.GetComponent<HeroWeaponCmp>();
            ShowWeaponInfo(cmp.GetBackpackWeapon(0), go);
        }

        private void ShowWeaponInfo(Item.WeaponItem weapon, GameObject go)
        {
            // The toast is created under the enclosing Canvas rather than under this window.
            Canvas c = GetComponentInParent<Canvas>();
            var toast = WeaponInfoToast.Create(weapon, c.transform);
            toast.SetWeaponInfo(weapon);
            
            var buttonRect = go.GetComponent<RectTransform>();
            Vector3[] worldCorners = new Vector3[4];
            buttonRect.GetWorldCorners(worldCorners);
            // GetWorldCorners fills in the order bottom-left, top-left, top-right, bottom-right.
            // Index 2 therefore places the toast 10 units right of and above the button's
            // top-right corner, with (1, 1) passed as the second argument.
            toast.SetPosition(worldCorners[2] + new Vector3(10, 10, 0), new Vector2(1, 1));
        }

        public override void CloseWindow()
        {
            base.CloseWindow();
            Time.timeScale = 1f;
        }

        public void OnResumeClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            CloseWindow();
        }

        public void OnHomeClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            // Progress is saved only outside Daily mode, and only while the current chapter is a
            // Battle or Boss chapter.
            var cType = MapSystem.Instance2.CurChapterType(GameController.Instance.GameMode);
            if (GameController.Instance.GameMode != GameMode.Daily)
            {
                if (cType == ChapterType.Battle || cType == ChapterType.Boss)
                {
                    GameController.Instance.SaveGame();
                }
            }
            
            Time.timeScale = 1f;
            SceneManager.LoadScene("StartScene");
            // LoadScene completes in a later frame, so CloseWindow still runs on this window after
            // the call.
            CloseWindow();
        }

        public void OnSettingClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Setting, transform.parent, 0.8f);
        }

        public void OnRecordClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
        }
    }
}

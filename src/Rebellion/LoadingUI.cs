/*
 * A data-bound loading screen that appears when a chapter starts loading. Start subscribes to hero
 * spawns, which set the avatar sprite by hero rank, and to GameController.ChapterLoading, then
 * hides the object. On each chapter load, OnBigWallTransition fades the background in and shows
 * the upper chapter row only when the chapter index has changed. It also moves the avatar over
 * "UpperLevel/Level{index}", lights the lower markers up to bigWallIndex, and loads the title
 * sprite "loading/m{index}" from the "loading" bundle. TitleSprite and AvatarSprite raise change
 * notifications for UnityWeld bindings.
 */
using UnityEngine;
using Rebellion.AssetBundles;
using UnityEngine.UI;
using DG.Tweening;
using UnityWeld.Binding;
using Rebellion;

namespace Rebellion
{
    [Binding]
    public class LoadingUI : NotifyPropertyBehavior
    {
        Sprite _titleSprite;
        [Binding]
        public Sprite TitleSprite {
            get { return _titleSprite; }
            set {
                // The equality check means that assigning the same sprite again raises no change
                // notification.
                if (_titleSprite != value)
                {
                    _titleSprite = value;
                    RaisePropertyChanged("TitleSprite");
                }
            }
        }
        Sprite _avatarSprite;
        [Binding]
        public Sprite AvatarSprite
        {
            get { return _avatarSprite; }
            set
            {
                if (_avatarSprite != value)
                {
                    _avatarSprite = value;
                    RaisePropertyChanged("AvatarSprite");
                }
            }
        }

        /// <summary>
        /// prevIndex starts at 0, so the first chapter index that is not 0 shows the upper row.
        /// </summary>
        private int prevIndex;

        void Start()
        {
            UnitSpawnMgr.Instance.HeroSpawned += OnHeroSpawn;
            Unit2 hero = GameController.Instance.HeroEntity;
            if (hero!= null)
            {
                // If the hero spawned before this Start ran, the event has already fired, so the
                // handler is called directly to set the avatar.
                OnHeroSpawn(hero);
            }
            GameController.Instance.ChapterLoading += OnBigWallTransition;
            // Deactivating after subscribing keeps both handlers attached while the screen is
            // hidden; OnBigWallTransition turns the object back on.
            gameObject.SetActive(false);
        }

        void OnHeroSpawn(Unit2 hero)
        {
            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>("hero_icon", "avatar_" + hero.Rank.ToString());
            // A missing asset leaves the previous avatar in place, because the Unity object check
            // is false for a null sprite.
            if (sprite) {
                AvatarSprite = sprite;
            }
        }

        void OnBigWallTransition(int index, int bigWallIndex)
        {
            Debug.Log($"{index}-{bigWallIndex}");
            this.gameObject.SetActive(true);
            Image image = this.GetComponent<Image>();
            Color c = image.color;
            // Alpha is reset to 0 on every transition, so the background fades in from fully
            // transparent over 0.5 s each time.
            c.a = 0;
            image.color = c;
            image.DOFade(1f, 0.5f);
            Canvas canvas = GetComponentInParent<Canvas>();
            Transform avatarTransform = transform.Find("Avatar");
            Transform upperLevel = transform.Find("UpperLevel");
            Transform arrow = transform.Find("Arrow");
            Transform title = transform.Find("Title");
            if (index != prevIndex)
            {

                upperLevel.gameObject.SetActive(true);
                avatarTransform.gameObject.SetActive(true);
                arrow.gameObject.SetActive(true);
                title.gameObject.SetActive(true);
                prevIndex = index;
            }
            else
            {
                upperLevel.gameObject.SetActive(false);
                avatarTransform.gameObject.SetActive(false);
                arrow.gameObject.SetActive(false);
                title.gameObject.SetActive(false);
            }
            Vector3 avatarPosition = transform.Find("UpperLevel/Level" + index.ToString()).position;
            // The -7 offset is given in canvas space and converted to world space, so the avatar's
            // shift scales with the canvas. Only the x offset is applied, and y keeps the avatar's
            // current height.
            Vector3 diff = canvas.transform.localToWorldMatrix.MultiplyVector(new Vector3(-7, 0, 0));
            avatarPosition.x += diff.x ;        avatarPosition.y = avatarTransform.transform.position.y;
            avatarTransform.position = avatarPosition;

            // There are five lower slots, and each slot's Text shows "index-bigWallIndex". For
            // example, with bigWallIndex = 3, slots 1 to 3 have "On" active but only slot 3 shows
            // its text, and slots 4 and 5 stay dark.
            for (int i = 1; i <= 5; ++i)
            {
                Transform level = transform.Find("LowerLevel/Level" + i.ToString());
                Transform on = level.Find("On");
                Transform text = level.Find("Text");
                if (text)
                {
                    text.GetComponent<Text>().text = $"{index}-{bigWallIndex}";
                }
                if(i <= bigWallIndex)
                {
                    //显示这张图
                    if (on)
                    {
                        on.gameObject.SetActive(true);
                    }
                    if (i == bigWallIndex)
                    {
                        text.gameObject.SetActive(true);
                    }
                    else
                    {
                        text.gameObject.SetActive(false);
                    }
                }
                //如果没有拿到的奖励给黑块
                else
                {
                    if (on)
                    {
                        on.gameObject.SetActive(false);
                    }
                    text.gameObject.SetActive(false);
                }
            }
            // The title sprite is assigned in the callback after the bundle loads, so it can
            // change after the screen is already visible.
            AssetBundleManager.LoadBundleWithDependencies("loading", false).AndThen((assetBundle) =>
            {

                string name = $"loading/m{index}";
                TitleSprite = AssetBundleManager.LoadAsset<Sprite>(name);
            });

        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

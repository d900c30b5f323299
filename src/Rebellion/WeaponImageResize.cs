/*
 * Fits an Image's sprite inside MaxSize and keeps its aspect ratio. When the sprite is taller than
 * it is wide, the image is turned -90 degrees about Z so that it lies sideways. Resize resizes at
 * once if a sprite is already assigned. Otherwise it polls each frame for up to 15 seconds in a
 * coroutine run on GameController.Instance. OnEnable also resizes whenever a sprite is present.
 * Reset restores the native size and clears the rotation.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// ウェポンイメージのサイズ変更
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class WeaponImageResize : MonoBehaviour
    {
        /// <summary>
        /// 最大サイズ
        /// </summary>
        public Vector2 MaxSize;

        /// <summary>
        /// コンポーネント
        /// </summary>
        private Image TypeImage;

        /// <summary>
        /// コンポーネント
        /// </summary>
        private RectTransform mRectTransform;
        
        void Awake()
        {
            TypeImage = GetComponent<Image>();
            mRectTransform = GetComponent<RectTransform>();
        }

        void OnEnable()
        {
            if (TypeImage.sprite != null)
            {
                ChangeSize();
            }
        }

        /// <summary>
        /// サイズ変更
        /// </summary>
        public void Resize()
        {
            transform.rotation = Quaternion.identity;

            // Covers a call made before Awake has cached the components.
            if (TypeImage == null)
            {
                TypeImage = GetComponent<Image>();
                mRectTransform = GetComponent<RectTransform>();
            }

            if (TypeImage.sprite != null)
            {
                ChangeSize();
                return;
            }

            // Started on another object because StartCoroutine fails on an inactive GameObject, so
            // the wait does not depend on this object being active.
            GameController.Instance.StartCoroutine(WaitSpriteSet());
        }

        /// <summary>
        /// サイズを元に戻す
        /// </summary>
        public void Reset()
        {
            transform.rotation = Quaternion.identity;
            TypeImage.SetNativeSize();
        }

        /// <summary>
        /// イメージがセットされるのを待つ
        /// </summary>
        IEnumerator WaitSpriteSet()
        {
            float timer = Time.time;
            // Ends as soon as a sprite appears; if none is set within 15 seconds, the image is
            // left untouched.
            while (Time.time - timer <= 15.0f)
            {
                if (TypeImage.sprite == null)
                {
                    yield return null;
                    continue;
                }
                break;
            }
            if (TypeImage.sprite != null)
            {
                ChangeSize();
            }
        }

        /// <summary>
        /// 画像をリサイズさせる
        /// </summary>
        void ChangeSize()
        {
            //イメージのサイズを取得
            TypeImage.SetNativeSize();
            Vector2 default_size = TypeImage.sprite.rect.size;

            // Sprites that already fit keep their native size, and their rotation is not changed
            // here.
            if (default_size.x <= MaxSize.x && default_size.y <= MaxSize.y)
            {
                return;
            }

            Vector2 size = default_size;
            bool is_rotated = false;
            
            //なるべく横向きにさせる(横持ちの武器や反転を防ぐ)
            if (size.y > size.x)
            {
                is_rotated = true;
                size = new Vector2(size.y, size.x);
            }

            // Example: sprite 100x300 and MaxSize 200x50 are swapped to 300x100, giving ratios 3
            // and 4. Because 3 is not greater than 4, the height limit applies: 50/100 = 0.5.
            float rate_default = size.x / size.y;
            float rate_max = MaxSize.x / MaxSize.y;

            float change_rate = 1;
            //横幅が指定サイズより大きい場合
            if (rate_default > rate_max)
            {
                change_rate = MaxSize.x / size.x;
            }
            //縦幅が指定サイズより大きい場合
            else
            {
                change_rate = MaxSize.y / size.y;
            }
            //リサイズ
            mRectTransform.sizeDelta = default_size * change_rate;

            //90度回転して表示する場合
            if (is_rotated)
            {
                // sizeDelta scales the unswapped size (50x150 in the example), and this turn
                // displays it as 150x50, which fits inside 200x50.
                transform.rotation = Quaternion.AngleAxis(-90, Vector3.forward);
            }
            else
            {
                transform.rotation = Quaternion.identity;
            }
        }
    }
}

/*
 * Caches the SpriteRenderer and remembers its alpha at first access, so fade code has a base alpha
 * to return to.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FadeSpriteRendererEffect : MonoBehaviour
    {
        private SpriteRenderer spriteRenderer;
        private float OriginalAlpha;
        [Tooltip("函数")]
        public Ease EaseMethod = Ease.OutSine;
        public SpriteRenderer CachedRenderer
        {
            get
            {
                if (!spriteRenderer)
                {
                    spriteRenderer = GetComponent<SpriteRenderer>();
                    // Captured only on the first CachedRenderer read; BaseAlpha returns 0 until
                    // that read happens.
                    OriginalAlpha = spriteRenderer.color.a;
                }
                return spriteRenderer;
            }
        }
        public float BaseAlpha
        {
            get
            {
                return OriginalAlpha;
            }
        }

        
    }
}

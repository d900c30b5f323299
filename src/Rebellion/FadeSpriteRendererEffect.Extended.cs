/*
 * Adds promise-returning fades to FadeSpriteRendererEffect. FadeIn tweens sprite alpha back to the
 * base alpha and FadeOut tweens it to zero, both with the effect's ease.
 */
using DG.Tweening;
using Promises;
using UnityEngine;

namespace Rebellion
{
    public static class FadeExtensions
    {
        public static IPromise2 FadeIn(this FadeSpriteRendererEffect self, float duration)
        {
            Promise promise = new Promise();
            // Reading CachedRenderer first also captures the original alpha, so BaseAlpha is valid
            // even on the first call.
            var sr = self.CachedRenderer;
            // A zero or negative duration sets alpha at once and resolves before the promise is
            // returned.
            if (duration <= 0f)
            {
                var color = sr.color;
                color.a = self.BaseAlpha;
                sr.color = color;
                promise.Resolve();
            }
            else
            {
                // The promise resolves only from onComplete, once the DOTween fade finishes.
                sr.DOFade(self.BaseAlpha, duration).SetEase(self.EaseMethod).onComplete += 
                    () =>
                    {
                        promise.Resolve();
                    };
            }

            return promise;
        }

        public static IPromise2 FadeOut(this FadeSpriteRendererEffect self, float duration)
        {
            Promise promise = new Promise();
            var sr = self.CachedRenderer;
            if (duration <= 0f)
            {
                var color = sr.color;
                color.a = 0;
                sr.color = color;
                promise.Resolve();
            }
            else
            {
                sr.DOFade(0, duration).SetEase(self.EaseMethod).onComplete +=
                    () =>
                    {
                        promise.Resolve();
                    };
            }

            return promise;
        }

    }
}

/*
 * Fades a corpse sprite to transparent over FadeDuration, after Delay seconds when Delay is
 * positive, and then calls Stop. Every tween carries the instance ID so Stop can kill it, and Stop
 * restores a white color for reuse.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class CorpseEffect : BaseEffect
    {
        SpriteRenderer sprite;

        void Awake()
        {
            sprite = GetComponentInChildren<SpriteRenderer>();
        }

        public override void Stop()
        {
            base.Stop();
            sprite.color = Color.white;
            // Killing by instance ID covers the tween from either branch of Play.
            DOTween.Kill(GetInstanceID());
        }

        public float Delay = -1;
        public float FadeDuration = 1;

        public override void Play(bool loop, float duration = -1)
        {
            // Play skips base.Play, so no base duration timer runs; the stop comes from tween
            // completion.
            if (Delay > 0)
            {
                Sequence sequence = DOTween.Sequence();
                sequence.PrependInterval(Delay);
                // Only the alpha target of 0 matters for the fade.
                var color = sprite.DOColor(new Color(255, 255, 255, 0), FadeDuration);
                sequence.Append(color);
                sequence.OnComplete(OnFinish);
                sequence.SetId(GetInstanceID());
            }
            else
            {
                var color = sprite.DOColor(new Color(255, 255, 255, 0), FadeDuration);
                color.OnComplete(Hide).SetId(GetInstanceID());
            }
        }

        void OnFinish()
        {
            Stop();
        }

        void Hide()
        {
            Stop();
        }
    }
}

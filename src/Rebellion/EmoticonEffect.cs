/*
 * Pops an emoticon in from zero scale with an overshoot ease and holds it at FixRotation every
 * late update. It counts the duration down by frame time, and at zero it stops and deactivates. A
 * negative duration becomes float.MaxValue, so the emoticon then stays until Stop is called.
 */
using UnityEngine;
using DG.Tweening;

namespace Rebellion
{
    public class EmoticonEffect : BaseEffect
    {
        public Quaternion FixRotation = Quaternion.Euler(0, 0, 0);
        bool finished;
        public override void Play(bool loop, float duration = -1)
        {
            // base.Play is not called, so the countdown in LateUpdate replaces the base timer.
            this.duration = duration < 0 ? float.MaxValue : duration;
            finished = false;
            transform.localScale = default(Vector3);
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            transform.DOScale(Vector3.one, 0.2f)
                .SetEase(Ease.OutBack).SetId(GetInstanceID());
        }

        public override void Stop()
        {
            base.Stop();
            // Deactivating after base.Stop hides the emoticon even when DestroyOnComplete is
            // false.
            gameObject.SetActive(false);
            DOTween.Kill(GetInstanceID());
        }

        void LateUpdate()
        {
            if (finished)
            {
                return;
            }
            if (duration <= 0)
            {
                // The finished flag keeps Stop from being called again on later frames.
                finished = true;
                Stop();
                return;
            }
            transform.rotation = FixRotation;
            duration -= Time.deltaTime;
        }
    }
}

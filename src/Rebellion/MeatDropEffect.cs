/*
 * Groups the AdvancedParticleEffect components on its direct children and forwards play, velocity
 * and particle-count calls to each of them. Awake caches one entry per child, in child order.
 * OnEnable subscribes to the first child's Stopped event so the group stops when that child stops.
 */
using UnityEngine;

namespace Rebellion
{
    public class MeatDropEffect : AdvancedParticleEffect
    {
        AdvancedParticleEffect[] _children;
        protected override void Awake()
        {
            // One slot per direct child; a child without an AdvancedParticleEffect leaves a null
            // slot.
            _children = new AdvancedParticleEffect[transform.childCount];
            for (int i = 0; i < transform.childCount; ++i)
            {
                _children[i] = transform.GetChild(i).GetComponent<AdvancedParticleEffect>();
            }
        }

        protected override void OnEnable()
        {
            // Only child 0 is watched, so its finish decides when the whole group stops.
            _children[0].Stopped += EffectFinish;
        }


        public override void Play(bool loop, float duration = -1)
        {
            // Sets isPlaying directly without calling base.Play, then starts every child with the
            // same loop and duration.
            isPlaying = true;
		
            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i].Play(loop, duration);
            }
        }


        public override void ApplyVelocity(Vector2 addVelocity, float killxi)
        {
            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i].ApplyVelocity(addVelocity, killxi);
            }
        }


        public override void ApplyDefaultVelocity()
        {
            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i].ApplyDefaultVelocity();
            }
        }

        public override void SetMaxParticles(int count)
        {
            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i].SetMaxParticles(count);
            }
        }



        /// <summary>
        /// Handler for child 0's Stopped event.
        /// </summary>
        void EffectFinish()
        {
            Stop();
        }
    }
}

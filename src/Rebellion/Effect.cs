/*
 * Plays one Spine animation on track 0 and, when any animation completes, despawns or destroys the
 * object depending on the flags. Play does nothing until Start has cached the skeleton, so on
 * first activation the animation starts from Start, and on later enables it starts from OnEnable.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion
{
    public class Effect : MonoBehaviour
    {
        [AnimationReference("", "", true, false)]
        public string EffectName;
        public bool Loop;
        public bool PlayOnEnable = true;
        public bool Recycled = true;
        public bool DestroyOnCompelete = true;

        SkeletonAnimation anim;

        void Start()
        {
            anim = GetComponent<SkeletonAnimation>();
            // The handler is subscribed once, on the AnimationState, so it stays attached across
            // pooling. For a looping animation Complete fires at the end of each cycle, so the
            // object is removed after the first loop.
            anim.AnimationState.Complete += OnCompelete;
            if (PlayOnEnable)
            {
                Play();
            }
        }

        void OnEnable()
        {
            if (PlayOnEnable)
            {
                Play();
            }
        }

        public void Play()
        {
            if (anim)
            {
                anim.state.SetAnimation(0, EffectName, Loop);
            }
        }

        void OnCompelete(TrackEntry trackEntry)
        {
            if (DestroyOnCompelete)
            {
                if (Recycled)
                {
                    TrashMan.despawn(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}

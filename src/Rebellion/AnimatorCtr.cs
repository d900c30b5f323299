/*
 * Plays a three-phase animation (start, loop, end) on this object's Animator, stretched or
 * squeezed to fit a bullet's lifetime. Awake hooks the parent BulletCmp so that launching calls
 * Play and a recalculated life calls Resume. Play and Resume split a duration across the phases
 * and chain them with Promise.Sequence. PlayClip swaps the controller, sets playback speed and
 * start position, then resolves its promise after a coroutine wait. Play records its start time,
 * and Resume reads it to find how far the animation has got.
 */
namespace Rebellion
{
    using System.Collections;
    using Promises;
    using UnityEngine;

    /// <summary>
    /// Guarantees an Animator on this object, so the GetComponent call in Awake finds one.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class AnimatorCtr : MonoBehaviour
    {
        /// <summary>
        /// Each phase's length is the length of its controller's first clip. Start and end
        /// controllers are used without a null check, while the loop controller may be empty, which
        /// gives that phase zero length.
        /// </summary>
        public RuntimeAnimatorController StartAnimator;
        public RuntimeAnimatorController Animator;
        public RuntimeAnimatorController EndAnimator;
        private Animator m_animator;
        /// <summary>
        /// Time.time when Play last ran. Resume measures elapsed time from here and never updates
        /// it, so repeated Resume calls all measure from the same Play.
        /// </summary>
        private float m_startTime;
        private float m_PlayTime;

        private void Awake()
        {
            this.m_animator = base.GetComponent<Animator>();

            // Searches this object and its parents; without a BulletCmp the subscriptions below
            // throw.
            var bulletCmp = base.GetComponentInParent<BulletCmp>();
            bulletCmp.Launched += LaunchEventCallback;
            bulletCmp.LifeRecalculated += ResumeEventCallback;
        }

        private void LaunchEventCallback(float duration)
        {
            this.Play(duration);
        }

        private void ResumeEventCallback(float duration)
        {
            this.Resume(duration);
        }

        public void Play(float duration)
        {
            // Cancels pending waits from an earlier schedule, so their promises never resolve and
            // the old sequence cannot advance over this one.
            base.StopAllCoroutines();

            var startAnimationTime = this.StartAnimator.animationClips[0].length;
            var animatorTime = this.Animator ? this.Animator.animationClips[0].length : 0;
            var endAnimatorTime = this.EndAnimator.animationClips[0].length;
            float totalAnimationTime = startAnimationTime + animatorTime + endAnimatorTime;

            // With clips of 0.5, 1 and 0.5 seconds (total 2) and a duration of 5, start and end
            // keep their natural lengths and the loop gets 5 - 0.5 - 0.5 = 4 seconds.
            if (duration > totalAnimationTime)
            {
                Promise.Sequence(
                    () =>
                    {
                        return this.PlayClip(this.StartAnimator, startAnimationTime);
                    },
                    () =>
                    {
                        // The loop clip repeats for the extra time without changing speed, so it
                        // keeps the speed the start clip set, which is 1 in this branch.
                        return this.PlayClip(this.Animator, duration - startAnimationTime - endAnimatorTime, 0, true);
                    },
                    () =>
                    {
                        return this.PlayClip(this.EndAnimator, endAnimatorTime);
                    }
                    );
            }
            else
            {
                // With the same clips and a duration of 1, p is 0.5, so the phases get 0.25, 0.5
                // and 0.25 seconds. The start clip runs at speed 2, and the loop inherits that
                // speed.
                float p = duration / totalAnimationTime;
                Promise.Sequence(
                    () =>
                    {
                        return this.PlayClip(this.StartAnimator, startAnimationTime * p);
                    },
                    () =>
                    {
                        return this.PlayClip(this.Animator, animatorTime * p, 0, true);
                    },
                    () =>
                    {
                        return this.PlayClip(this.EndAnimator, endAnimatorTime * p);
                    }
                    );
            }

            this.m_startTime = Time.time;
            this.m_PlayTime = duration;
        }

        public void Resume(float duration)
        {
            base.StopAllCoroutines();

            // Elapsed time since Play picks which phase the animation is in, and the rest is
            // rescheduled to fit the new duration.
            var passedTime = Time.time - this.m_startTime;

            var startAnimationTime = this.StartAnimator.animationClips[0].length;
            var animatorTime = this.Animator ? this.Animator.animationClips[0].length : 0;
            var endAnimatorTime = this.EndAnimator.animationClips[0].length;

            if (passedTime < startAnimationTime) // 在开始阶段
            {
                // A 0.5 second start clip with 0.2 seconds passed gives startP 0.4 and leaves 0.3
                // seconds of start to play from that point.
                float startP = passedTime / startAnimationTime;
                startAnimationTime -= passedTime;

                float totalAnimationTime = startAnimationTime + animatorTime + endAnimatorTime;

                if (duration > totalAnimationTime)
                {
                    Promise.Sequence(
                        () =>
                        {
                            return this.PlayClip(this.StartAnimator, startAnimationTime, startP);
                        },
                        () =>
                        {
                            return this.PlayClip(this.Animator, duration - startAnimationTime - endAnimatorTime, 0, true);
                        },
                        () =>
                        {
                            return this.PlayClip(this.EndAnimator, endAnimatorTime);
                        }
                        );
                }
                else
                {
                    float p = duration / totalAnimationTime;
                    Promise.Sequence(
                        () =>
                        {
                            return this.PlayClip(this.StartAnimator, startAnimationTime * p, startP);
                        },
                        () =>
                        {
                            return this.PlayClip(this.Animator, animatorTime * p, 0, true);
                        },
                        () =>
                        {
                            return this.PlayClip(this.EndAnimator, endAnimatorTime * p);
                        }
                        );
                }
            }
            else if (passedTime < startAnimationTime + animatorTime) // 在循环播放阶段
            {
                float p = (passedTime - startAnimationTime) / animatorTime;
                animatorTime -= (passedTime - startAnimationTime);
                float totalAnimationTime = animatorTime + endAnimatorTime;

                if (duration > totalAnimationTime)
                {
                    Promise.Sequence(
                        () =>
                        {
                            // The loop restarts from its beginning and fills the whole duration
                            // except the end clip's time.
                            return this.PlayClip(this.Animator, duration - endAnimatorTime, 0, true);
                        },
                        () =>
                        {
                            return this.PlayClip(this.EndAnimator, endAnimatorTime);
                        }
                        );
                }
                else
                {
                    float pp = duration / totalAnimationTime;
                    Promise.Sequence(
                        () =>
                        {
                            // Here the loop resumes from the fraction already played instead of
                            // from 0.
                            return this.PlayClip(this.Animator, animatorTime * pp, p, true);
                        },
                        () =>
                        {
                            return this.PlayClip(this.EndAnimator, endAnimatorTime * pp);
                        }
                        );
                }
            }
            else if (passedTime < startAnimationTime + animatorTime + endAnimatorTime) // 在结束播放阶段
            {
                // The end phase plays only the end clip, called directly rather than through a
                // sequence.
                float p = (passedTime - startAnimationTime - animatorTime) / endAnimatorTime;
                endAnimatorTime -= (passedTime - startAnimationTime - animatorTime);
                float totalAnimationTime = endAnimatorTime;

                if (duration > totalAnimationTime)
                {
                    // Even when the duration is longer, only the remaining end time is played.
                    this.PlayClip(this.EndAnimator, endAnimatorTime, p, false);
                }
                else
                {
                    float pp = duration / totalAnimationTime;
                    this.PlayClip(this.EndAnimator, endAnimatorTime * pp, p, false);
                }
            }
            else
            {
                // Elapsed time is past all three phases, so nothing is scheduled, and the
                // coroutines stopped above leave the animation idle.
                Debug.LogError("error time");
            }
        }

        private IPromise2 PlayClip(RuntimeAnimatorController controller, float clipDuration, float startPercent = 0, bool repeat = false)
        {
            var promise = new Promise();

            // A missing controller or a non-positive duration skips the animation, but the wait
            // still runs and resolves, so a sequence moves on to its next phase.
            if ((bool)controller && clipDuration > 0)
            {
                if (!repeat)
                {
                    float actualTime = controller.animationClips[0].length;
                    // Speed makes the unplayed part of the clip last clipDuration. For a 0.5
                    // second clip from startPercent 0.5 over 0.25 seconds, speed is 0.5 / (0.25 /
                    // 0.5) = 1.
                    this.m_animator.speed = actualTime / (clipDuration / (1 - startPercent));
                }

                this.m_animator.runtimeAnimatorController = controller;
                // Restarts playback at the normalized time startPercent.
                this.m_animator.Play(0, -1, startPercent);
            }

            // WaitForSeconds counts scaled game time, so time scale changes also stretch each
            // phase.
            base.StartCoroutine(this.WaitThenCallback(clipDuration, () =>
                {
                    promise.Resolve();
                }));

            return promise;
        }

        private IEnumerator WaitThenCallback(float delaySeconds, System.Action callback)
        {
            yield return new WaitForSeconds(delaySeconds);
            callback();
        }
    }
}

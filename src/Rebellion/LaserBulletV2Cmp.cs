/*
 * Drives a laser bullet's visuals: a lightning line from the LaserCenter child to the laser's far
 * end, plus optional looping Spine animations on the LaserHead and LaserEnd children. Awake finds
 * the children and SetUnit resolves the animations by name. Each shape update rescales head and
 * end to the laser width and moves the line's second key point and the end sprite to the second
 * laser point. Starting plays the loops; stopping or interrupting empties the Spine tracks and
 * stops the line.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.LightningBolt;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rebellion
{
    public sealed class LaserBulletV2Cmp : LaserBulletBaseCmp
    {
        /// <summary>
        /// Animation names looked up in each skeleton's data by SetUnit; both default to the same
        /// name.
        /// </summary>
        public string HEADANIMATION = "animation";
        public string ENDANIMATION = "animation";
        private LightningBoltScript laserCenter;
        private SkeletonAnimation LaserHead;
        private SkeletonAnimation LaserEnd;
        private Spine.AnimationEntry animationHead;
        private Spine.AnimationEntry animationEnd;
        private Coroutine _waitPickCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // LaserCenter is read without a null check, so that child must exist; head and end are
            // optional and every use of them is guarded.
            laserCenter = transform.Find("LaserCenter").GetComponent<LightningBoltScript>();
            if (transform.Find("LaserHead"))
            {
                LaserHead = transform.Find("LaserHead").GetComponent<SkeletonAnimation>();
            }
            if (transform.Find("LaserEnd"))
            {
                LaserEnd = transform.Find("LaserEnd").GetComponent<SkeletonAnimation>();
            }
            // Seeds two key points so indexes 0 and 1 exist; index 0 stays at the LaserCenter
            // origin and UpdateLaserShape rewrites only index 1.
            laserCenter.KeyPoints.Add(Vector3.zero);
            laserCenter.KeyPoints.Add(Vector3.zero);
        }

        public override void SetUnit(int typeId, UnitKind ownerType)
        {
            base.SetUnit(typeId, ownerType);
            if (LaserHead)
            {
                animationHead = LaserHead.skeleton.Data.FindAnimation(HEADANIMATION);
                // Hands the base class the head loop length in seconds.
                HeadAnimationLength = animationHead.Duration;
            }
            if (LaserEnd)
            {
                animationEnd = LaserEnd.skeleton.Data.FindAnimation(ENDANIMATION);
            }
        }

        protected override void UpdateLaserShape()
        {
            base.UpdateLaserShape();
            // Needs a start and an end point; with fewer, the previous shape stays as it was.
            if (LaserPoints.Count < 2)
            {
                return;
            }
            float distance = Mathf.Sqrt((LaserPoints[1] - LaserPoints[0]).sqrMagnitude);
            // Uniform scale that fits head and end art, whose reference height is OriSize.y, to
            // the laser width; e.g. Width 20 and OriSize.y 40 give 0.5.
            float s = Width / OriSize.y;
            if (LaserHead)
            {
                LaserHead.transform.localScale = new Vector3(s, s, 1);
            }
            if (laserCenter != null)
            {
                if (laserCenter.LineRend)
                {
                    laserCenter.LineRend.startWidth = Width;
                    laserCenter.LineRend.endWidth = Width;
                }

                // Key points are in LaserCenter's local space, so the world end point is converted
                // first.
                laserCenter.KeyPoints[1] = laserCenter.transform.worldToLocalMatrix.MultiplyPoint3x4(LaserPoints[1]);
            }
            if (LaserEnd)
            {
                LaserEnd.transform.localScale = new Vector3(s, s, 1);
                LaserEnd.transform.position = LaserPoints[1];
            }
        }

        public override void InterruptShine()
        {
            // An already ended laser is left alone, so EndLaser is not called on it again.
            if (CurrentState != LaserState.ended)
            {
                if (LaserHead)
                {
                    LaserHead.state.EmptyTrack(0, 0f);
                }

                laserCenter.Stop();
                if (LaserEnd)
                {
                    LaserEnd.state.EmptyTrack(0, 0f);
                }

                EndLaser();
            }
        }

        private IEnumerator WaitCoroutine(float delaySeconds, System.Action onComplete)
        {
            yield return new WaitForSeconds(delaySeconds);
            onComplete();
            // Cleared after the callback so StartLife's cancel check sees no pending wait.
            _waitPickCoroutine = null;
        }

        protected override void PlayStartAnimation()
        {
            if (LaserHead)
            {
                // Loops on track 0, the same track that InterruptShine and StopAnimations empty.
                LaserHead.state.SetAnimation(0, animationHead, true);
            }
            laserCenter.Startup();
            if (LaserEnd)
            {
                LaserEnd.state.SetAnimation(0, animationEnd, true);
            }
        }

        protected override void StopAnimations()
        {
            if (LaserHead)
            {
                LaserHead.state.EmptyTrack(0, 0f);
            }
            laserCenter.Stop();
            if (LaserEnd)
            {
                LaserEnd.state.EmptyTrack(0, 0f);
            }
        }

        public override void StartLife()
        {
            base.StartLife();
            // Cancels a wait still pending when life restarts, so its callback cannot fire during
            // the new life.
            if (_waitPickCoroutine != null)
            {
                StopCoroutine(_waitPickCoroutine);
                _waitPickCoroutine = null;
            }
        }
    }
}

/*
 * Draws the laser with up to three Spine skeletons: an optional head, a required center and an
 * optional end. The center is stretched along the first beam segment, with the end sprite placed
 * at its far end. Start animations loop while shining, and end animations play once from EndLaser.
 * StartLife shortens the shining time by the center's end animation so it fits inside the bullet's
 * life.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Rebellion.Abilities;



namespace Rebellion
{
    public sealed class LaserBulletCmp : LaserBulletBaseCmp
    {
        /// <summary>
        /// Both names are looked up in every skeleton, and a name that a skeleton lacks leaves its
        /// entry null.
        /// </summary>
        public string HEADANIMATION = "animation";
        [Header("激光消失动画")] public string ENDANIMATION = "animaiton2";
        
        private SkeletonAnimation centerSkeleton;
        private SkeletonAnimation headSkeleton;
        private SkeletonAnimation endSkeleton;

        private AnimationEntry centerStartAnimation;
        private AnimationEntry endStartAnimation;
        private AnimationEntry centerEndAnimation;
        private AnimationEntry headStartAnimation;
        private AnimationEntry headEndAnimation;
        private AnimationEntry endEndAnimation;
        

        protected override void Awake()
        {
            base.Awake();
            Transform headTrans = transform.Find("LaserHead");
            if (headTrans)
            {
                headSkeleton = headTrans.GetComponent<SkeletonAnimation>();
            }

            // The LaserCenter child is required; without it this line throws.
            centerSkeleton = transform.Find("LaserCenter").GetComponent<SkeletonAnimation>();

            Transform endTrans = transform.Find("LaserEnd");
            if (endTrans)
            {
                endSkeleton = endTrans.GetComponent<SkeletonAnimation>();
            }
        }



        public override void SetUnit(int id, UnitKind kind)
        {
            base.SetUnit(id, kind);
            if (headSkeleton)
            {
                headStartAnimation = headSkeleton.skeleton.Data.FindAnimation(HEADANIMATION);
                headEndAnimation = headSkeleton.skeleton.Data.FindAnimation(ENDANIMATION);
            }
            
            centerStartAnimation = centerSkeleton.skeleton.Data.FindAnimation(HEADANIMATION);
            centerEndAnimation = centerSkeleton.skeleton.Data.FindAnimation(ENDANIMATION);

            if (endSkeleton)
            {
                endStartAnimation = endSkeleton.skeleton.Data.FindAnimation(HEADANIMATION);
                endEndAnimation = endSkeleton.skeleton.Data.FindAnimation(ENDANIMATION);
            }
            
            
            // The center skeleton must contain the start animation, or reading Duration throws.
            HeadAnimationLength = centerStartAnimation.Duration;
        }
        
        protected override void UpdateLaserShape()
        {
            base.UpdateLaserShape();

            List<Vector2> laserPos = LaserPoints;
            if (laserPos.Count < 2)
            {
                return;
            }            
            
            // Only the first segment is drawn, so bounced or chained segments do not stretch these
            // sprites; the length is kept at least 0.75.
            float length = Mathf.Sqrt((laserPos[1] - laserPos[0]).sqrMagnitude);

            if (length < 0.75f)
            {
                length = 0.75f;
            }

            // Example: OriSize (2, 0.3), Width 0.15 and a 10-unit segment give 0.5 across the
            // beam, a center x scale of 5, and the end sprite at local x 10.
            float lengthScale = Width / OriSize.y;

            if (headSkeleton)
            {
                headSkeleton.transform.localScale = new Vector3(lengthScale, lengthScale,
                    1.0f);
            }

            centerSkeleton.transform.localScale = new Vector3(length / OriSize.x, lengthScale, 1.0f);

            

            if (endSkeleton)
            {
                endSkeleton.transform.localScale = new Vector3(lengthScale, lengthScale,
                    1.0f);
                endSkeleton.transform.localPosition = new Vector2(length, 0);
            }
        }

        

        /// <summary>
        /// Clears every track and ends the laser early, which starts the one-shot end animations;
        /// after the laser has ended it does nothing.
        /// </summary>
        public override void InterruptShine()
        {
            if (CurrentState != LaserState.ended)
            {
                if (headSkeleton)
                {
                    headSkeleton.state.SetEmptyAnimation(0, 0f);
                }

                centerSkeleton.state.SetEmptyAnimation(0, 0f);
                if (endSkeleton)
                {
                    endSkeleton.state.SetEmptyAnimation(0, 0f);
                }
                EndLaser();
            }
        }
        

        protected override void PlayStartAnimation()
        {
            if (headSkeleton)
            {
                headSkeleton.state.SetAnimation(0, headStartAnimation, true);
            }

            centerSkeleton.state.SetAnimation(0, centerStartAnimation, true);

            if (endSkeleton)
            {
                endSkeleton.state.SetAnimation(0, endStartAnimation, true);
            }
        }

        protected override void StopAnimations()
        {
            if (headSkeleton)
            {
                headSkeleton.state.SetEmptyAnimation(0, 0f);
            }

            centerSkeleton.state.SetEmptyAnimation(0, 0f);

            if (endSkeleton)
            {
                endSkeleton.state.SetEmptyAnimation(0, 0f);
            }
        }

        /// <summary>
        /// Example: Life 2 and a 0.5-second end animation make the laser end at 1.5, leaving the
        /// last half second for that animation.
        /// </summary>
        public override void StartLife()
        {
            base.StartLife();
            if (centerEndAnimation != null)
            {
                LifeEndTime -= centerEndAnimation.duration;
            }
        }


        /// <summary>
        /// Each end animation replaces track 0 without looping; skeletons lacking one are skipped.
        /// </summary>
        protected override void EndLaser()
        {
            base.EndLaser();

            if (headSkeleton && headEndAnimation != null)
            {
                headSkeleton.state.SetAnimation(0, headEndAnimation, false);
            }
            
            if (centerEndAnimation != null)
            {
                centerSkeleton.state.SetAnimation(0, centerEndAnimation, false);
            }

            if (endSkeleton && endEndAnimation != null)
            {
                endSkeleton.state.SetAnimation(0, endEndAnimation, false);
            }
        }
    }
}

/*
 * Moves a particle effect in two stages: it first eases out toward a spread point, then follows a
 * quadratic Bézier curve to Target and raises Arrived. SetSpreadDirect needs Target set and fixes
 * the spread point, the middle control point and the gather time. Play resets the clock, and
 * Update advances it while the base effect is playing.
 */
using UnityEngine;

namespace Rebellion
{
    // 粒子特效
    public class TarotParticleEffect : BaseEffect
    {
        public Transform Target;
        [InspectorText("飞散速度")]
        public float SpreadSpeed;
        [InspectorText("飞散距离")]
        public float SpreadDistance;
        [InspectorText("飞散过程的时间")]
        public float SpreadTime;
        [InspectorText("汇聚速度")]
        public float GahterSpeed;
        [Tooltip("贝塞尔曲线第一个点到第二个点的连线在起点终点连线上的投影长度与起点终点连线长度的比值")]
        public float BezierPos1Ratio;
        [Tooltip("贝塞尔曲线第一个点到第二个点的连线在起点终点连线上的投影点到第二个点的连线的长度")]
        public float BezierPos1Offset;

        private Vector3 fp_SpreadPoint;
        private Vector3 fp_BezierPos1;
        private float fv_GatherTime;
        private float fv_TimeElapsed;

        public float GatherDuration => fv_GatherTime;

        public event System.Action Arrived;

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void Play(bool isLoop, float duration = -1f)
        {
            base.Play(isLoop, duration);
            fv_TimeElapsed = 0;
        }

        public void SetSpreadDirect(Vector3 spreadDirect)
        {
            var direction = spreadDirect.normalized;
            fp_SpreadPoint = transform.position + direction * SpreadDistance;


            var vDis = Target.position - fp_SpreadPoint;
            Vector3 temp_AnchorPos = fp_SpreadPoint + vDis * BezierPos1Ratio;
            Vector3 temp_OffsetVec;
            // The control point sits BezierPos1Ratio of the way from the spread point to the
            // target and is pushed BezierPos1Offset sideways in the x-y plane, on a random side.
            // Spread point at the origin, target at (10,0,0), ratio 0.5 and offset 2 give (5,2,0)
            // or (5,-2,0).
            if (Random.value > 0.5f)
            {
                temp_OffsetVec = new Vector3(-vDis.y, vDis.x, 0).normalized * BezierPos1Offset;
            }
            else
            {
                temp_OffsetVec = new Vector3(vDis.y, -vDis.x, 0).normalized * BezierPos1Offset;
            }
            fp_BezierPos1 = temp_AnchorPos + temp_OffsetVec;
            // The gather time is the two control segments' length over GahterSpeed; in that
            // example about 10.77 divided by the speed.
            var length_ = (fp_BezierPos1 - fp_SpreadPoint).magnitude + (Target.position - fp_BezierPos1).magnitude;
            fv_GatherTime = length_ / GahterSpeed;
        }

        void Update()
        {
            if (!isPlaying)
                return;

            // Past SpreadTime plus the gather time it snaps to the target, then clears Arrived
            // after calling it, so its handlers run only once.
            if (fv_TimeElapsed > SpreadTime + fv_GatherTime)
            {
                transform.position = Target.position;
                if (Arrived != null)
                {
                    Arrived();
                    Arrived = null;
                }
            }
            else if (fv_TimeElapsed > SpreadTime)
            {
                // The end point is read from Target every frame, so a moving target is still
                // reached, while the other two points stay fixed.
                transform.position = GetBezierPoint2(fp_SpreadPoint, fp_BezierPos1, Target.position, (fv_TimeElapsed - SpreadTime) / fv_GatherTime);
            }
            else
            {
                // Each frame covers a fraction of the remaining distance equal to SpreadSpeed
                // times the frame time, so it slows as it nears the spread point.
                transform.position = Vector3.Lerp(transform.position, fp_SpreadPoint, SpreadSpeed * Time.deltaTime);
            }
            fv_TimeElapsed += Time.deltaTime;
        }

        /// <summary>
        /// With the example points and t 0.5, A is (2.5,1,0), B is (7.5,1,0) and the result is
        /// (5,1,0).
        /// </summary>
        private Vector3 GetBezierPoint2(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            Vector3 A = (1 - t) * p0 + t * p1;
            Vector3 B = (1 - t) * p1 + t * p2;
            return (1 - t) * A + t * B;
        }
    }
}

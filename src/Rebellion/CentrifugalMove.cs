/*
 * Runs CircularMove's LateUpdate first, then pushes the object straight away from
 * RotateAroundTransform at CentrifugalSpeed units per second, so the orbit spirals outward.
 */
using UnityEngine;
using FreeTools;


namespace Rebellion
{
    public class CentrifugalMove : CircularMove
    {
        public float CentrifugalSpeed = 1;

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // 离心运动
            var outward = (transform.position - RotateAroundTransform.position).normalized;

            transform.position += CentrifugalSpeed * outward * Time.deltaTime;
        }
    }
}

/*
 * Sets the Spine skeleton's alpha once at Start, so later edits to Opacity have no effect.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;

namespace Rebellion
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class SkeletonOpactiy : MonoBehaviour
    {

        [Range(0f,1f)]
		public float Opacity = 0.5f;

        void Start()
        {
            var skeletonAnimation = GetComponent<SkeletonAnimation>();
            skeletonAnimation.Skeleton.A = Opacity;
        }
    }
}

/*
 * Tints the Spine skeleton once at Start with the three channel values and leaves alpha unchanged.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;

namespace Rebellion
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class SkeletonRGB : MonoBehaviour
    {

        /// <summary>
        /// Each channel is limited to 0 to 1 in the inspector, and 1 leaves that channel unchanged.
        /// </summary>
        [Range(0f,1f)]
		public float red = 0.5f;
        [Range(0f,1f)]
		public float green = 0.5f;
        [Range(0f,1f)]
		public float blue = 0.5f;

        void Start()
        {
            var skeletonAnimation = GetComponent<SkeletonAnimation>();
            // Later changes to these fields are not applied again.
            skeletonAnimation.Skeleton.R = red;
            skeletonAnimation.Skeleton.G = green;
            skeletonAnimation.Skeleton.B = blue;
        }
    }
}

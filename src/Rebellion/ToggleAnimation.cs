/*
 * Turns every Spine SkeletonAnimation under this object on or off together, and starts with all of
 * them off.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Rebellion
{
    public sealed class ToggleAnimation : MonoBehaviour
    {
        SkeletonAnimation[] skeletonAnimations;

        void Awake()
        {
            // The list is built once, so animations added as children later are not affected by
            // Toggle.
            skeletonAnimations = GetComponentsInChildren<SkeletonAnimation>();
            Toggle(false);
        }
        public void Toggle(bool on)
        {
            foreach (var sa in skeletonAnimations)
            {
                sa.enabled = on;
            }
        }
    }
}

/*
 * Drives a Spine parachute from its parent drop's events. Landed plays the first clip once.
 * Collected plays the second clip and despawns the whole drop object when that clip completes, so
 * an ADropCmp must be found in the parents by Start.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion.DropItem
{
    [AddComponentMenu("DropItem/ParachunteAnimation")]
    public class ParachunteAnimation : MonoBehaviour
    {
        SkeletonAnimation _skeletonAnimation;

        void Awake()
        {
            _skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        void Start()
        {
            ADropCmp dropCmp = GetComponentInParent<ADropCmp>();

            dropCmp.Landed += (sender) =>
            {
                _skeletonAnimation.state.SetAnimation(0, "animation", false);
            };

            dropCmp.Collected += (sender) =>
            {
                _skeletonAnimation.state.SetAnimation(0, "animation2", false).Complete += entry => 
                {
                    TrashMan.despawn(dropCmp.gameObject);
                };
            };
        }
    }
}

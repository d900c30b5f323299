/*
 * Each frame after Update, copies the target's world position onto this object on the axes
 * switched on and leaves the others as they are; by default x and y follow and z stays.
 */
using UnityEngine;

namespace Rebellion
{
    public class FollowTarget : MonoBehaviour
    {
        [Header("跟随对象")] public Transform Target;
        [Header("参数")]
        public bool FollowX = true;
        [Header("参数")]
        public bool FollowY = true;
        [Header("参数")]
        public bool FollowZ;

        private bool shouldHide;

        void LateUpdate()
        {
            if (!Target)
                return;

            // Once SetShouldHide has been called, this object deactivates itself as soon as the
            // target is inactive in the hierarchy; the position is still copied for that frame.
            if (shouldHide && !Target.gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }

            var position = Target.position;
            var thisPosition = transform.position;

            if (FollowX)
                thisPosition.x = position.x;
            if (FollowY)
                thisPosition.y = position.y;
            if (FollowZ)
                thisPosition.z = position.z;
            
            transform.position = thisPosition;
        }

        public void SetShouldHide()
        {
            shouldHide = true;
        }
    }
}

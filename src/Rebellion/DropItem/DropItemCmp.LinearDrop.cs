/*
 * Moves a drop in a straight line at the velocity given to SetVel until its z reaches zero, then
 * reports it collected. Drop raises Landed at once, tweens the transform, and fulfils the returned
 * promise when Collected is raised.
 */
using DG.Tweening;
using Promises;
using UnityEngine;

namespace Rebellion.DropItem
{
    [AddComponentMenu("DropItem/LinerDropCmp")]
    public class LinerDropCmp : ADropCmp
    {
        private Vector3 _vel;

        public override IPromise2 Drop()
        {
            Promise promise = new Promise();
            // This is the time for z to reach zero at a constant z speed. For z = 2 and _vel.z =
            // -4 it is 0.5; any result that is not positive takes the immediate branch.
            float duration = - transform.position.z / (_vel.z);

            base.RaiseLanded();

            if (duration > 0f)
            {
                var target = transform.position + _vel * duration;
                transform.DOMove(target, duration).SetEase(Ease.Linear).onComplete+= () =>
                {
                    RaiseCollected();
                    promise.Fulfill();
                };
            }
            else
            {
                RaiseCollected();
                promise.Fulfill();
            }

            return promise;

        }

        public override void SetVel(Vector3 vel)
        {
            _vel = vel;
        }
    }
}

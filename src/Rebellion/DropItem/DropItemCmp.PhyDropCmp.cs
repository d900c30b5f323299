/*
 * Drops an item with a rigidbody, keeping it frozen until Drop is called. Awake saves the authored
 * constraints and freezes everything. Drop restores the saved constraints, applies the velocity
 * from SetVel and raises Landed. After the estimated fall time plus SlideDuration it raises
 * Collected and fulfils the promise. Disabling the object freezes it again.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using Promises;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

namespace Rebellion.DropItem
{
    [AddComponentMenu("DropItem/PhyDropCmp")]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Collider))]
    public class PhyDropCmp : ADropCmp
    {
        Rigidbody _rigidbody;
        public float SlideDuration = 1f;
        RigidbodyConstraints _constraints;

        private Vector3 _vel;

        public Rigidbody Body { get { return _rigidbody; } }

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();

            _constraints = _rigidbody.constraints;
            // The body stays frozen in position and rotation until Drop restores _constraints.
            _rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        }

        private void OnDisable()
        {
            _rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        }

        public override void SetVel(Vector3 vel)
        {
            _vel = vel;
        }

        public void SetConstraints(RigidbodyConstraints constr)
        {
            _rigidbody.constraints = constr;
        }

        public override IPromise2 Drop()
        {
            Promise promise = new Promise();

            float gravity = Physics.gravity.z;
            float velocityZ = _vel.z;
            float height = transform.position.z;

            // This is a root of height + v·t + gravity·t²/2 = 0 along z. With height 0 and v 0 it
            // gives 0, so the wait is SlideDuration alone. A negative root is clamped to zero
            // below.
            float duration = (Mathf.Sqrt(velocityZ * velocityZ - 2 * gravity * height) - velocityZ) / gravity;

            if(duration < 0)
            {
                duration = 0;
            }

            // SlideDuration adds time after the estimated touchdown; PhyExplosionEffect sets it to
            // zero.
            duration += SlideDuration;

            _rigidbody.constraints = _constraints;
            _rigidbody.velocity = _vel;

            base.RaiseLanded();

            // Collected comes from this timed coroutine rather than from any collision.
            StartCoroutine(DelayedCall(duration, () => 
                {
                    RaiseCollected();
                    promise.Fulfill();
                }
            ));


            return promise;
        }


        private IEnumerator DelayedCall(float delay, Action onComplete)
        {
            yield return new WaitForSeconds(delay);
            onComplete();
        }

    }
}

/*
 * Abstract base for a drop component: subclasses set its velocity and run the drop as a promise,
 * then report landing and collection through the protected Raise helpers.
 */
using Promises;
using System;
using UnityEngine;

namespace Rebellion.DropItem
{
    public abstract class ADropCmp : MonoBehaviour
    {
        public abstract void SetVel(Vector3 velocity);
        public abstract IPromise2 Drop();
        public event Action<ADropCmp> Landed;
        public event Action<ADropCmp> Collected;
        protected void RaiseLanded() => Landed?.Invoke(this);
        protected void RaiseCollected() => Collected?.Invoke(this);
    }
}

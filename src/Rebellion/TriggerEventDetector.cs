/*
 * Relays this object's 2D trigger callbacks as C# events, passing the detector itself with the
 * other collider so one handler can serve several detectors. When the object is disabled or
 * destroyed while a collider is still recorded as inside, it raises a matching exit for that
 * collider.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public class TriggerEventDetector : MonoBehaviour
    {
        public event Action<TriggerEventDetector, Collider2D> TriggerEntered,
            TriggerExited, TriggerStayed;

        public Collider2D Collider {
            get { return _collider; }
        }

        /// <summary>
        /// Filled lazily on the first enter that has a subscriber, so Collider stays null until
        /// then.
        /// </summary>
        private Collider2D _collider;
        /// <summary>
        /// Only the most recently entered collider is recorded, and any exit clears it.
        /// </summary>
        private Collider2D _lastCollider;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            _lastCollider = collision;
            if (TriggerEntered != null) {
                if (_collider == null) {
                    _collider = GetComponent<Collider2D>();
                }
                TriggerEntered(this, collision);
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            _lastCollider = null;
            if (TriggerExited != null) {
                TriggerExited(this, collision);
            }
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            if (TriggerStayed != null) {
                TriggerStayed(this, collision);
            }
        }

        private void OnDisable()
        {
            if (_lastCollider) {
                OnTriggerExit2D(_lastCollider);
            }
        }

        private void OnDestroy()
        {
            if (_lastCollider) {
                OnTriggerExit2D(_lastCollider);
            }
        }
    }
}

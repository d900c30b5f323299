/*
 * Keeps a sword bullet's Collider2D active only between two Spine animation events. OnEnable
 * disables the collider, an event named castEvent enables it and one named cast2Event disables it
 * again; any other event changes nothing. The handler is attached to the child SkeletonAnimation's
 * AnimationState in Start, so Awake must have found a SkeletonAnimation.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Rebellion
{
    public class SwordBulletDelayCol : MonoBehaviour
    {
        [AnimationReference("", "", true, false)]
        public string attack = "attack";
        [EventName("", "", true, false)]
        public string castEvent = "cast";
        [EventName("", "", true, false)]
        public string cast2Event = "cast2";

        private SkeletonAnimation _skeletonAnimation;
        private Collider2D _collider2D;
        private bool m_started;
        private float m_lastUpdateTime;
        private void Awake()
        {
            _skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

		private void Start()
		{
            _skeletonAnimation.AnimationState.Event += HandleEvent;
		}

		/// <summary>
		/// Lazy lookup, so both OnEnable and the event handler find the collider whichever runs
		/// first; without a Collider2D both do nothing.
		/// </summary>
		private void _InitCollider2D()
        {
            if(_collider2D == null)
            {
                _collider2D = GetComponent<Collider2D>();
            }
        }

        private void OnEnable()
        {
            _InitCollider2D();
            this.m_started = false;
            if(_collider2D != null)
            {
                this.m_lastUpdateTime = Time.time;
                this.m_started = true;
                _collider2D.enabled = false;
            }
        }

        private void HandleEvent(TrackEntry trackEntry, SpineEventArgs e)
        {
            _InitCollider2D();
            if(e.Data.Name == castEvent)
            {
                if(_collider2D != null)
                {
                    _collider2D.enabled = true;
                }
            }
            else if(e.Data.Name == cast2Event)
            {
                if(_collider2D != null)
                {
                    _collider2D.enabled = false;
                }
            }
        }
    }
}

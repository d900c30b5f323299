/*
 * Drives a Spine SkeletonAnimation on its own clock instead of every frame. Start disables the
 * animation's own updates. Update then advances it by the accumulated time once that time reaches
 * the update interval. The interval is one frame at the chosen rate while visible and, when
 * EnableOptimization is on, one second while off screen.
 */
using Spine.Unity;
using UnityEngine;


namespace Rebellion
{
    public sealed class ManualUpdateSkeletonAnimation : MonoBehaviour
    {
        /// <summary>
        /// Values are clamped to 20 to 60, so 100 becomes 60 with an interval of 1/60 s. Setting
        /// the rate also switches back to the visible interval.
        /// </summary>
        public int FrameRate
        {
            set
            {
                _framesPerSecond = Mathf.Clamp(value, 20, 60);
                frameInterval = 1.0f / _framesPerSecond;
                updateInterval = frameInterval;
            }
        }

        [SerializeField]
        [InspectorLabel("FramesPerSecond")]
        private int _framesPerSecond = 30;

        public bool EnableOptimization = true;

        public SkeletonAnimation SkeletonAnimation;

        private float updateInterval;

        private float frameInterval;

        private float elapsed;

        // Start is called before the first frame update
        void Start()
        {
            frameInterval = 1.0f / _framesPerSecond;
            updateInterval = frameInterval;
            if (SkeletonAnimation == null)
            {
                SkeletonAnimation = this.GetComponent<SkeletonAnimation>();
            }

            // Disabling the component stops Unity calling its Update and LateUpdate; the zero-time
            // update then poses the first frame.
            SkeletonAnimation.Initialize(false);
            SkeletonAnimation.enabled = false;
            UpdateSkeleton(0.0f);
        }

        // Update is called once per frame
        void Update()
        {
            this.elapsed += Time.deltaTime;
            if (this.elapsed >= this.updateInterval)
            {
                // Passing the whole accumulated time keeps animation time in step with real time.
                // At 30 fps and a 60 Hz frame rate, every second frame advances it by about 1/30
                // s.
                UpdateSkeleton(this.elapsed);
                // All the accumulated time was just applied, so the counter restarts from zero.
                this.elapsed = 0.0f;
            }
        }

        private void UpdateSkeleton(float deltaTime)
        {
            SkeletonAnimation.Update(deltaTime);
            SkeletonAnimation.LateUpdate();
        }

        private void OnBecameInvisible()
        {
            if (EnableOptimization)
            {
                updateInterval = 1.0f;
            }
        }

        private void OnBecameVisible()
        {
            updateInterval = frameInterval;
        }
    }

}

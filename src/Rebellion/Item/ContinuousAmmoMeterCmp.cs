/*
 * Turns time spent firing into ammo use: while active, Update accumulates frame time and
 * ResetCousumeInterval charges one unit per elapsed ConsumeInterval through Consume, keeping the
 * leftover time for later.
 */
using UnityEngine;

namespace Rebellion.Item
{
    public sealed class ContinuousAmmoMeterCmp : AmmoMeterCmp
    {
        [Header("弹药消耗间隔")]
        [Range(0.008333334f, 100f)]
        public float ConsumeInterval = 1.0f / 120;

        private float _offsetTime;

        /// <summary>
        /// True means idle: StartConsumeAmmo clears it to begin counting, and EndConsumeAmmo sets
        /// it and settles the remaining time.
        /// </summary>
        private bool _isConsuming = true;

        public void StartConsumeAmmo()
        {
            _isConsuming = false;
        }

        public void EndConsumeAmmo()
        {
            _isConsuming = true;
            ResetCousumeInterval();
        }

        private void Update()
        {
            if (_isConsuming)
            {
                return;
            }
            // Settles before adding this frame's time, so each frame's delta is charged on the
            // next frame or at EndConsumeAmmo.
            ResetCousumeInterval();
            _offsetTime += Time.deltaTime;
        }

        private void ResetCousumeInterval()
        {
            float newOffsetTime = _offsetTime - ConsumeInterval;
            if (newOffsetTime == 0.0f)
            {
                Consume(1);
                _offsetTime = 0.0f;
            }
            else if (newOffsetTime > 0)
            {
                // With an interval of 1/120 (about 0.00833) and 0.03 s accumulated, the excess
                // 0.02167 gives 2 + 1 = 3 units and leaves about 0.005.
                int consumedNum = (int)(newOffsetTime / ConsumeInterval) + 1;
                Consume(consumedNum);
                _offsetTime = newOffsetTime % ConsumeInterval;
            }
        }
    }
}

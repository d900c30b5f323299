/*
 * Ramps a sibling Rotating's speed linearly from StartSpeed to EndSpeed over duration seconds,
 * restarting each time the component is enabled, then holds EndSpeed.
 */
using UnityEngine;

namespace Rebellion
{
    public class RotatingSpeedChange : MonoBehaviour
    {
        public float StartSpeed = 1000;
        public float EndSpeed = 600;
        public float duration = 1;
        float curTime = 0;
        private float speedDelta;
        Rotating rotating;
        void Start()
        {
            rotating = GetComponent<Rotating>();
            // Computed once in Start, so later edits to either speed do not change the ramp's
            // slope.
            speedDelta = EndSpeed - StartSpeed;
        }

        private void OnEnable()
        {
            curTime = 0;
        }


        void Update()
        {
            if (rotating != null)
            {
                if (curTime < duration)
                {
                    curTime += Time.deltaTime;
                    // With 1000 to 600 over 1 s, t = 0.5 gives 1000 - 400 × 0.5 = 800.
                    float t = curTime / duration;
                    rotating.RotationSpeed = StartSpeed + speedDelta * t;
                }
                else
                {
                    rotating.RotationSpeed = EndSpeed;
                }

            }
        }
    }
}

/*
 * Moves its GameObject along a timed hop. Move sets up a constant planar velocity plus a z
 * velocity that gravity reverses, and Update integrates both each frame until the time runs out.
 * On the final frame the position's z is set to 0, the jumping flag clears and the optional
 * callback runs once.
 */
using UnityEngine;

namespace Rebellion
{
    public class Jump : MonoBehaviour
    {
        private const float gravity = 9.8f;

        public bool IsJumping
        {
            get { return _jumping; }
        }

        private System.Action _onFinished;

        private Vector3 _v0;
        private Vector3 _v1;
        private Vector3 _a1;
        private float _t;
        private bool _jumping;

        public void Move(Vector2 dir, float distance, float time, System.Action onFinished)
        {
            // Planar speed is distance over time; for example, a distance of 4 over 0.5 s gives 8
            // units per second along the normalized direction.
            _v0 = dir.normalized * (distance / time);
            // The starting z velocity is -g*t/2 and the acceleration is +g, so z velocity reaches
            // zero halfway and ends at +g*t/2, bringing the z offset back near zero. For t = 1, it
            // starts at -4.9.
            _v1 = -Vector3.forward * (gravity / 2 * time);

            _a1 = Vector3.forward * gravity;
            _t = time;
            _onFinished = onFinished;

            _jumping = true;
        }

        private void Update()
        {
            if (!_jumping)
                return;

            _t = _t - Time.deltaTime;
            var deltaPositon = _v0 * Time.deltaTime + _v1 * Time.deltaTime;
            _v1 = _v1 + _a1 * Time.deltaTime;
            transform.position += deltaPositon;
            if (_t <= 0)
            {
                // Stepping frame by frame leaves a small z error and can overshoot the time, so z
                // is forced to 0 on the last frame.
                var origin = transform.position;
                transform.position = new UnityEngine.Vector3(origin.x, origin.y, 0);
                _jumping = false;
                if (_onFinished!=null)
                {
                    _onFinished();
                    _onFinished = null;
                }
            }
        } 
    }
}

/*
 * Swings the object along Direction about Origin with a sine or cosine of elapsed time, amplitude
 * Peak and period Cycle seconds. Setting Origin restarts the clock.
 */
using UnityEngine;

namespace Rebellion {
    public class HarmonicMove : MonoBehaviour {
        /// <summary>
        /// The inspector writes this field directly, so it skips the setter's normalization and its
        /// length scales the swing.
        /// </summary>
        [SerializeField, InspectorLabel("Direct")] Vector3 _direct = Vector3.up;

        public WaveType Func;
        public float Peak = 1f;
        public float Cycle = Mathf.PI * 2;

        // 調和振動を行う方角
        public Vector3 Direction { get { return _direct; } set { _direct = value.normalized; } }

        // 中心座標
        public Vector3 Origin { get { return _center; } set { _center = value; this._passTime = 0; } }

        float _passTime;
        Vector3 _center;

        void LateUpdate() {
            _passTime += Time.deltaTime;

            switch (Func) {
                case WaveType.Sin: // sin
                    // At _passTime = Cycle/4 the phase is π/2, so the offset equals Peak.
                    transform.position = _center + Direction * Peak * Mathf.Sin(_passTime * 2 * Mathf.PI / Cycle);
                    break;
                case WaveType.Cos: // cos
                    transform.position = _center + Direction * Peak * Mathf.Cos(_passTime * 2 * Mathf.PI / Cycle);
                    break;
            }
        }
    }
}

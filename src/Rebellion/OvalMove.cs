/*
 * Moves the object on an axis-aligned ellipse with radii radiusX and radiusY around
 * RotateAroundTransform, one lap every Cycle seconds. A direction sign of 1 runs the angle down
 * from 2π, and the other sign runs it up. OnEnable works out the phase from where the object
 * already is, so the orbit carries on from there. Update rebuilds the position from that phase
 * every frame.
 */
using UnityEngine;

namespace Rebellion {
    public class OvalMove : ARotateAroundMove {
        const float _PI2 = Mathf.PI * 2;

        public float radiusX;
        public float radiusY;
        public float Cycle;

        float _passTime;

        void OnEnable() {
            if (!RotateAroundTransform) { return; }

            // 現在座標
            Vector3 d = transform.position - RotateAroundTransform.position;

            // Recovers the phase from the current position by inverting the position and angle formulas in
            // Update, so the orbit continues from here.
            float angle = Mathf.Atan2(d.y * radiusX, d.x * radiusY);
            // Atan2 returns -π..π; shifting it puts the angle in 0..2π.
            if (angle < 0) angle += _PI2;

            if (directionSign == 1f) {
                angle = _PI2 - angle;
            }

            // Cycle 4 with the object straight above the center: Atan2 gives π/2, sign 1 turns it
            // into 3π/2, so _passTime is 3, and Update then gives back angle π/2.
            _passTime = Cycle * (angle / _PI2);
        }

        void Update() {
            _passTime += Time.deltaTime;
            // Wrapping keeps t in 0..1 within one lap.
            if (_passTime > Cycle) _passTime -= Cycle;

            float t = _passTime / Cycle;
            float angle = (directionSign == 1f) ? (_PI2 - t * _PI2) : (t * _PI2); // 逆回転の場合は逆になる

            float x = radiusX * Mathf.Cos(angle);
            float y = radiusY * Mathf.Sin(angle);

            var pos = new Vector2(x, y);
            transform.position = RotateAroundTransform.position + (Vector3)pos;

            if (RotateByVelocity) {
                // For pos = (a cosθ, b sinθ) this vector is a·b·sign·(a sinθ, -b cosθ), the
                // ellipse's tangent pointing along the motion.
                var watashi = new Vector2(directionSign * radiusX * radiusX * pos.y, -directionSign * radiusY * radiusY * pos.x);
                float dir = Mathf.Atan2(watashi.y, watashi.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(0, 0, dir); // 楕円の式を微分して接線の角度を求める
            }
        }
    }
}

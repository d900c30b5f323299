/*
 * Moves a Rigidbody2D outward from an expansion center with exponential growth: position = center
 * + offset * ExpandedSpeed^t, where t is physics time since the last start. Move and Reflect go
 * through BeginExpand, which puts the center behind the current position so the starting velocity
 * is about dir*speed. SetExpandCenter takes an explicit center instead. FixedUpdate drives the
 * body only while the base's _running flag is set, and the Calc methods give closed-form distance
 * and speed for the same curve.
 */
using UnityEngine;

namespace Rebellion {
    [RequireComponent(typeof(Rigidbody2D))]
    public class ExpandedMove : BaseMove {
        // 拡大の中心
        Vector2 _expandCenter;
        // 拡大の向き
        Vector2 _expandDir;
        // 加速度係数
        public float ExpandedSpeed = 1.1f;

        float _dtime;
        Rigidbody2D _thisRigidbody2D;

        protected override void Awake() {
            base.Awake();

            _thisRigidbody2D = GetComponent<Rigidbody2D>();
            // MovePosition is only called in FixedUpdate, so interpolation smooths what is drawn
            // between physics steps.
            _thisRigidbody2D.interpolation = RigidbodyInterpolation2D.Interpolate;
        }


        public override void Move(Vector3 dir, float speed) {
            base.Move(dir, speed);

            BeginExpand(dir, speed);
        }

        protected void BeginExpand(Vector3 dir, float speed) {
            // The offset is sized so that offset * (a - 1) equals dir*speed: dir (1,0), speed 2
            // and ExpandedSpeed 1.1 give offset (20,0), with the center 20 units behind.
            // ExpandedSpeed must not be 1, which divides by zero.
            _expandDir = dir * speed / (ExpandedSpeed - 1f);
            _expandCenter = (Vector2)transform.position - _expandDir;
            _dtime = 0f;

            if (SetRotationAtStartMove) {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            }
        }

        public virtual void SetExpandCenter(Vector3 pos) {
            _expandCenter = pos; // 拡大の中心は移動開始座標とする
            // The full offset from the center is kept, not a unit vector, so its length sets the
            // starting scale of the motion.
            _expandDir = (Vector2)transform.position - _expandCenter; // 拡大の向きを求める
            _dtime = 0f;

            if (SetRotationAtStartMove) {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(_expandDir.y, _expandDir.x) * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// At _dtime 0, a^0 is 1, so the body stays where the expansion began; with an offset of
        /// (20,0) and a = 1.1, it is 22 units from the center after one second.
        /// </summary>
        void FixedUpdate() {
            if (!_running) { return; }

            // 拡大の式 v = 拡大の中心 + 拡大の向きベクトル * 加速度係数の指数乗
            _thisRigidbody2D.MovePosition(_expandCenter + _expandDir * Mathf.Pow(ExpandedSpeed, _dtime));

            _dtime += Time.fixedDeltaTime; // 経過時間を求める
        }

        public override Vector3 GetVelocity() {
            Vector3 f;

            // v = Speed * (a ^ t) = (x(t) - x(0)) / t
            float d = (ExpandedSpeed - 1f);
            // At the start, the offset times (a - 1) gives back exactly the dir*speed that
            // BeginExpand used.
            f = ((Vector2)transform.position - _expandCenter) * d; // d = Speed / (a ^ t) = a - 1 ... (あくまで条件を満たすのは t >> 0 の時のみ)

            return f;
        }

        public override bool Reflect(Vector3 normal) {
            // Reflects only when moving into the surface; restarting from the current position
            // with the current speed also resets _dtime.
            if (Vector3.Angle(GetDirect(), normal) > 90) {
                var dir = Vector2.Reflect(GetDirect(), normal);

                this.BeginExpand(dir.normalized, GetSpeed());
                _bulletCmp.AdjustShadowPosition(_bulletCmp.ShadowHeight);

                return true;
            }

            return false;
        }



        // 指定速度になる時間
        public override float CalcLifeTime(float speed, float targetSpeed) {
            // Solves CalcMoveRange's d * (a^t - 1) = targetSpeed for t: speed 1 and a = 1.1 give d
            // = 10, so a target of 10 takes log base 1.1 of 2, about 7.27 s.
            float d = speed / (ExpandedSpeed - 1f);

            // v = d * (a ^ t)
            // t = log[a](v/d)
            // t = ln(v/d) / ln(a)
            return Mathf.Log((targetSpeed + d) / d, ExpandedSpeed);
        }

        // 指定秒間の移動距離
        public override float CalcMoveRange(float speed, float lifeTime) {
            // t = 0 .. x に積分する
            // s = ∫v dt
            //   = ∫Sa^t dt
            //   = S/ln(a) * (a^x - 1)
            float d = speed / (ExpandedSpeed - 1f);
            // Speed 1 over 10 s at a = 1.1: 10 * (2.594 - 1), about 15.94.
            return d * (Mathf.Pow(ExpandedSpeed, lifeTime) - 1f);
        }

        // 指定秒後の速度
        public override float CalcEndSpeed(float speed, float lifeTime) {
            return speed * Mathf.Pow(ExpandedSpeed, lifeTime);
        }

        // CalcEndSpeedが指定速度になる初速
        public override float CalcStartSpeed(float speed, float lifeTime) {
            // Inverse of CalcEndSpeed for the same lifetime.
            return speed / Mathf.Pow(ExpandedSpeed, lifeTime);
        }

        public override Vector3 GetDirect() {
            return _expandDir.normalized;
        }

        public override float GetSpeed() {
            return GetVelocity().magnitude;
        }
    }
}

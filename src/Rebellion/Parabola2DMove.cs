/*
 * Launches the object in the XY plane as a simple projectile. Move sets velocity to dir*speed, and
 * each FixedUpdate moves the transform by that velocity and then takes Gravity off its y, with no
 * rigidbody. Nothing moves until Move has run and the base's _running flag is set. GetDirect and
 * GetSpeed read the live velocity, so they bend and change under gravity, while the Calc methods
 * treat speed as constant.
 */
using UnityEngine;

namespace Rebellion {
    // 放物線 カスタムした重力をかけて更に横移動がかかる2D式で移動
    public class Parabola2DMove : BaseMove {
        public float Gravity = 9.8f;

        Vector3 _velocity;
        Vector2 _checkPoint;
        bool _move;

        public bool IsLaunched { get { return _move; } }

        public override void Move(Vector3 dir, float speed) {
            base.Move(dir, speed);

            // dir is not normalized here, so its length also scales the launch speed.
            _velocity = dir * speed;
            _move = true;

            if (SetRotationAtStartMove) {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            }
        }

        public override Vector3 GetVelocity() {
            return _velocity;
        }

        /// <summary>
        /// Position is stepped before gravity, so each step uses the velocity from the start of the
        /// step; with Gravity 9.8 and a 0.02 s step, y velocity drops 0.196 per step.
        /// </summary>
        void FixedUpdate() {
            if (!_running) { return; }

            // 移動中じゃなかったら移動処理はせず以下の処理も実行しないで処理を終える
            if (!_move) return;

            // 移動
            transform.position += _velocity * Time.fixedDeltaTime;

            // 落下
            _velocity.y -= Gravity * Time.fixedDeltaTime;
        }



        // 指定速度になる時間
        public override float CalcLifeTime(float speed, float targetSpeed) {
            return targetSpeed / speed;
        }

        // 指定秒間の移動距離
        public override float CalcMoveRange(float speed, float lifeTime) {
            return speed * lifeTime;
        }

        // 指定秒後の速度
        public override float CalcEndSpeed(float speed, float lifeTime) {
            return speed;
        }

        // CalcEndSpeedが指定速度になる初速
        public override float CalcStartSpeed(float speed, float lifeTime) {
            return speed;
        }

        public override Vector3 GetDirect() {
            return _velocity.normalized;
        }

        public override float GetSpeed() {
            return _velocity.magnitude;
        }
    }
}

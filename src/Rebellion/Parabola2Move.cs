/*
 * Arcs the object through z while it moves across XY at a constant dir*speed. The z velocity
 * starts at -speed*tan(Angle) and Gravity pulls it toward positive z, so the object rises toward
 * negative z and comes back after the flight time. When that time runs out it sets z to 0, stops,
 * plays CompleteSound through SoundManager and raises Completed. GetVelocity, GetDirect and
 * GetSpeed report only the XY launch values.
 */
using UnityEngine;

namespace Rebellion {
    // 放物線 カスタムした重力をかけて更に横移動がかかる2D式で移動
    public class Parabola2Move : BaseMove {
        public float Angle  = 45f;
        public float Gravity = 19.6f;

        public event System.Action<Parabola2Move> Completed;

        Vector3 _velocity;
        Vector2 _direct_norm;
        float _speed;
        Vector3 _accele;
        Vector3 _checkPoint;
        float _dtime;
        bool _move;

        public bool IsLaunched { get { return _move; } }

        public int CompleteSound;

        public override void Move(Vector3 dir, float speed) {
            dir.Normalize();
            base.Move(dir, speed);

            _direct_norm = dir;
            _speed = speed;

            // 傾き(y) = 横(x展開) * tanΘ

            // 打ち出し方向
            // 水平方向 : 縦方向 = 1 : tanΘ

            // 打ち出し速度 = Normalポジション(1, tanΘ).normalized * Speed
            Vector3 a = new Vector3(0, 0 ,- speed * Mathf.Tan(Angle * Mathf.Deg2Rad));
            // _direct_norm is a Vector2, so the z velocity comes only from a: speed 10 at 45°
            // gives (dx*10, dy*10, -10).
            _velocity = (Vector3)_direct_norm * _speed + a;

            _accele = Vector3.forward * Gravity;
            // Flight time is twice the time gravity needs to cancel the z velocity: 2 * 10 / 19.6,
            // about 1.02 s.
            _dtime = 2f * (-a.z / Gravity);

            _move = true;

            if (SetRotationAtStartMove) {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            }
        }

        public override Vector3 GetVelocity() {
            return _direct_norm * _speed;
        }

        void FixedUpdate() {
            if (!_running) { return; }

            // 移動中じゃなかったら移動処理はせず以下の処理も実行しないで処理を終える
            if (!_move) return;

            // 移動
            transform.position += _velocity * Time.fixedDeltaTime;

            // 落下
            _velocity += _accele * Time.fixedDeltaTime;


            // The timer counts down after the step, so the landing check sees this step's
            // movement.
            if ((_dtime -= Time.fixedDeltaTime) <= 0) {
                // Sets z to 0 so leftover z from the discrete steps does not remain after landing.
                transform.position = new Vector3(transform.position.x, transform.position.y, 0);
                _move = false;

                Singleton<SoundManager>.Instance.PlayThrottled(CompleteSound, transform.position, false);

                if (Completed != null) { Completed(this); }
            }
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
            return _direct_norm;
        }

        public override float GetSpeed() {
            return _speed;
        }
    }
}

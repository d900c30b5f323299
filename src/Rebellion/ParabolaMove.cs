/*
 * Runs one z-arc integrator with two ways to launch. The four-argument Move covers a distance in a
 * set time and calls a callback on landing, while Move(Vector3, float) works out the flight time
 * from dir.z. FixedUpdate steps the position, adds GRAVITY along z and counts down the time. When
 * the time is up it places the object at _endPosition in XY with z 0 and clears the callback.
 */
using System;
using UnityEngine;

namespace Rebellion {
    public sealed class ParabolaMove : BaseMove {
        const float GRAVITY = 19.6f;

        Vector3 _velocity;
        Vector3 _direct;
        float _speed;
        Vector3 _checkPoint;
        Vector3 _accele;
        Vector2 _endPosition;
        float _dtime;
        bool _move;
        Action<ParabolaMove> _onCompleted;
        
        public bool IsLaunched { get { return _move; } }

        public void Move(Vector2 dir, float distance, float time, Action<ParabolaMove> onCompleted) {
            _direct = dir.normalized;
            // Even speed across XY: 10 units over 2 s gives 5.
            _speed = distance / time;

            base.Move(_direct, _speed);

            // With GRAVITY 19.6 the z velocity goes from -9.8T to +9.8T over time T, so z comes
            // back to where it started when the timer ends; for T = 2 it starts at -19.6.
            _checkPoint = -Vector3.forward * (9.8f * time);

            _velocity = _direct * _speed + _checkPoint;
            _accele = Vector3.forward * GRAVITY;
            _dtime = time;
            _onCompleted = onCompleted;
            _move = true;
            // Storing into a Vector2 drops z, so the end point is the start XY plus distance along
            // dir.
            _endPosition = transform.position + (Vector3)dir.normalized * distance;
        }

        public override void Move(Vector3 dir, float speed) {
            base.Move(dir, speed);

            _direct = dir;
            _speed = speed;
            _checkPoint = new Vector3(0, 0, dir.z * speed);

            _velocity = dir * speed;
            _accele = Vector3.forward * GRAVITY;
            // Flight time is positive only when dir.z is negative: dir.z -0.5 at speed 19.6 gives
            // z velocity -9.8 and 1 s; with dir.z zero or above, the first step ends the flight.
            _dtime = -(2 * dir.z * speed) / GRAVITY;

            _onCompleted = null;
            _move = true;
            // The full product is added, but only its XY part is kept in _endPosition.
            _endPosition = transform.position + _direct * _speed * _dtime;
        }

        public override Vector3 GetVelocity() {
            // Reports the launch direction and speed, not the live velocity that gravity changes.
            return _direct * _speed;
        }

        void FixedUpdate() {
            if (!_running) { return; }

            // 移動中じゃなかったら移動処理はせず以下の処理も実行しないで処理を終える
            if (!_move) return;

            // 移動
            transform.position += _velocity * Time.fixedDeltaTime;

            // 落下
            _velocity += _accele * Time.fixedDeltaTime;


            if ((_dtime -= Time.fixedDeltaTime) <= 0) {
                // _endPosition is a Vector2, so this also sets z to 0.
                transform.position = _endPosition; // 目標座標に置く　イレギュラー対策
                _move = false;

                if (_onCompleted != null) {
                    _onCompleted(this);
                    // Cleared after calling, so each launch fires its callback at most once.
                    _onCompleted = null;
                }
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
            return _direct;
        }

        public override float GetSpeed() {
            return _speed;
        }
    }
}

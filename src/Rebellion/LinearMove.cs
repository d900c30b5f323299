/*
 * Gives a Rigidbody2D a constant velocity along a normalized direction. Move normalizes the
 * direction and hands it to BeginMove; Reflect calls BeginMove again to bounce. Direction and
 * speed are cached, so GetVelocity, GetDirect and GetSpeed report these values rather than reading
 * the body. The Calc methods assume the speed never changes.
 */
using UnityEngine;

namespace Rebellion {
    [RequireComponent(typeof(Rigidbody2D))]
    public class LinearMove : BaseMove {
        public bool flipxWhenLeft;
        protected Rigidbody2D body;
        protected Vector2 moveDirection;
        protected float currentSpeed;

        protected override void Awake() {
            base.Awake();

            body = GetComponent<Rigidbody2D>();
        }

        public override void Move(Vector3 dir, float speed) {
            // Normalizing makes speed the true magnitude of the velocity; Unity turns a near-zero
            // vector into zero.
            dir.Normalize();

            base.Move(dir, speed);

            BeginMove(dir, speed);
        }

        protected void BeginMove(Vector3 dir, float speed) {
            // moveDirection is a Vector2, so any z part of dir is dropped here.
            moveDirection = dir;
            currentSpeed = speed;
            body.velocity = dir * speed;


            if (SetRotationAtStartMove) {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
                // Moving left, e.g. dir (-1,0), Atan2 gives z 180, which becomes a 180° turn about
                // X with z negated, mirroring the object instead of showing it upside down.
                if (flipxWhenLeft) {
                    var zAngle = 0f;
                    var n = 1;
                    if (dir.x < 0) {
                        zAngle = 180;
                        n = -1;
                    }
                    var curZrot = transform.rotation.eulerAngles.z;
                    transform.rotation = Quaternion.Euler(zAngle, 0, n * curZrot);
                }
            } else if (flipxWhenLeft) {
                // Without rotation at start, leftward motion only turns the object 180° about Y.
                var yAngle = 0f;
                if (dir.x < 0) {
                    yAngle = 180;
                }
                transform.rotation = Quaternion.Euler(0, yAngle, 0);
            }
        }

        public override bool Reflect(Vector3 normal) {
            // Only bounces when moving against the normal; Reflect keeps the speed, and BeginMove
            // also reapplies rotation and flipping.
            if (Vector3.Angle(moveDirection,normal) > 90) {
                var dir = Vector3.Reflect(moveDirection, normal);

                this.BeginMove(dir, currentSpeed);
                _bulletCmp.AdjustShadowPosition(_bulletCmp.ShadowHeight);

                return true;
            }

            return false;
        }

        public override Vector3 GetVelocity() {
            return moveDirection * currentSpeed;
        }

        [UnityEngine.ContextMenu("Show Speed")]
        void ShowSpeed() {
            Debug.LogError("Speed:" + currentSpeed);
        }

        // 指定速度になる時間
        public override float CalcLifeTime(float speed, float targetSpeed) {
            // With constant speed this treats targetSpeed as a distance: 10 at speed 2 gives 5 s.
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
            return moveDirection;
        }

        public override float GetSpeed() {
            return currentSpeed;
        }
    }
}

/*
 * Orbits the object every LateUpdate around RotateAroundTransform's position about Axis, turning
 * RotateSpeed degrees per second times the base class's direction sign. With RotateByVelocity set,
 * the object's orientation turns with the orbit and can be pointed away from the center through
 * transform.right. Otherwise its rotation is put back after each step, so only its position moves.
 * When the object sits on the center in x and y, it can only spin in place.
 */
using UnityEngine;

namespace Rebellion {
    public class CircularMove : ARotateAroundMove {
        public float RotateSpeed = 36f;
        public Vector3 Axis = Vector3.forward;
        public bool randomRange;
        public float range = 100f;
        public bool lookAtCenter;

        private void OnEnable() {
            if (randomRange) {
                // Randomizes the speed on each enable around the current value: RotateSpeed 36
                // with range 100 gives anything from -64 to 136, so the orbit can run backwards.
                RotateSpeed = Random.Range(RotateSpeed - range, RotateSpeed + range);
            }
        }

        protected virtual void LateUpdate() {
            Vector3 dir = transform.position - RotateAroundTransform.position;

            // Only x and y are compared; rotating around a point the object already sits on would
            // not move it.
            if (Geometry.GeometryUtil.ApproximatelyEqual(dir.x, 0f) && Geometry.GeometryUtil.ApproximatelyEqual(dir.y, 0f)) {
                if (RotateByVelocity) {
                    float rot = RotateSpeed * Time.deltaTime * directionSign;
                    transform.Rotate(0, 0, rot);
                }
            } else {
                float rot = RotateSpeed * Time.deltaTime * directionSign;

                if (RotateByVelocity) {
                    transform.RotateAround(RotateAroundTransform.position, Axis, rot);

                    if (lookAtCenter) {
                        transform.right = transform.position - RotateAroundTransform.position;
                    }
                } else {
                    // RotateAround changes rotation as well as position, so the rotation is saved
                    // and restored here.
                    var old_rot = transform.rotation;
                    transform.RotateAround(RotateAroundTransform.position, Axis, rot);
                    transform.rotation = old_rot;
                }
            }
        }
    }
}

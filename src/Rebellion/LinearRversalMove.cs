/*
 * Moves like LinearMove but in the opposite direction; the direction is negated before LinearMove
 * normalizes it.
 */
using UnityEngine;

namespace Rebellion {
    [RequireComponent(typeof(Rigidbody2D))]
    public class LinearRversalMove : LinearMove {
        // 方向を逆転させた移動処理
        public override void Move(Vector3 dir, float speed) {
            base.Move(-dir, speed);
        }
    }
}

using UnityEngine;

namespace Rebellion {
    /// <summary>
    /// Base for movers that travel around RotateAroundTransform. Subclasses read directionSign
    /// every frame.
    /// </summary>
    public abstract class ARotateAroundMove : MonoBehaviour {
        public Transform RotateAroundTransform;
        public bool RotateByVelocity;

        // 向きを反転させる 反時計回り(デフォルト) false 時計回り true
        public void SetDirection(bool isClockwise) { directionSign = isClockwise ? -1f : 1f; }

        protected float directionSign = 1f; // 向きを反転させる 反時計回り(デフォルト) 1f 時計回り -1f
    }
}

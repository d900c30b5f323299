/*
 * Defines the links of a trailing chain. Each node stays a fixed Distance from its parent and
 * turns its offset toward a preferred direction at a limited rate, never going below a ground
 * height. The root restores every node's last pose with WillRotate, then calls RotateStep in list
 * order, so each node reads a parent position already updated this frame.
 */
namespace Rebellion
{
    using UnityEngine;

    #region Abstract Class
    public abstract class ACloakNode : MonoBehaviour
    {
        //旋转前恢复记录的位置
        public abstract void  WillRotate();

        //开始旋转
        public abstract void RotateStep(float deltaTime);

        //返回世界坐标
        public abstract Vector3 Position();
    }
    #endregion


    public class CloakNode : ACloakNode
    {
        public float Ground;
        
        //旋转速度
        public float RotateSpeed;

        //移动速度
        public float LineSpeed;

        //移动距离
        public float Distance;

        //始边方向
        public Vector2 InitStableDirect;

        //定边方向
        private Vector2 _currentDirection;
        public Vector2 CurrentDirection
        {
            get { return _currentDirection; }
            set { _currentDirection = value; }
        }

        //上一个布点
        private ACloakNode _parent;
        public ACloakNode Parent { get { return _parent; }set { _parent = value; } }

        float _sqrDistance;

        public bool IsRotateDirect = true;

        Vector3 _lastPosition;
        Quaternion _lastRotation;

        public void Init()
        {
            _sqrDistance = Distance * Distance;
            _currentDirection = InitStableDirect;
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
        }

        public override void RotateStep(float deltaTime)
        {
            // A node without a parent is never moved; the root assigns parents in its Init.
            if (Parent == null)
                return;
            float maxRadians = RotateSpeed * deltaTime;
            float maxMagnitude = LineSpeed * deltaTime;
            Vector3 offset = transform.position - Parent.Position();

            // A zero offset has no direction, so it is replaced by a rightward offset of length
            // Distance.
            if (offset.magnitude == 0)
            {
                offset = Vector2.right * Distance;
            }

            // RotateTowards turns the offset by at most RotateSpeed*deltaTime radians and changes
            // its length by at most LineSpeed*deltaTime. For example, RotateSpeed 3 at deltaTime
            // 0.02 allows 0.06 radians this frame.
            if (!Mathf.Approximately(Vector2.Angle(offset, _currentDirection), 0))
            {
                offset = Vector3.RotateTowards(offset, _currentDirection, maxRadians, maxMagnitude);
            }

            // The length is reset to Distance here, so the rotation only sets the direction and
            // the link keeps its fixed length.
            Vector3 targetPosition = Parent.Position() + offset.normalized * Distance;

            // Only y is clamped, so a node pressed against the ground can end up closer to its
            // parent than Distance.
            if (targetPosition.y < Ground)
            {
                targetPosition.y = Ground;
            }

            transform.position = targetPosition;

            //根据移动的方向旋转
            if (IsRotateDirect)
            {
                // Points the node's local x axis along the offset from its parent.
                transform.rotation = Quaternion.FromToRotation(Vector2.right, offset);
            }

            _lastPosition = transform.position;

            _lastRotation = transform.rotation;
        }

        public override Vector3 Position()
        {
            return transform.position;
        }

        /// <summary>
        /// Restoring the stored world pose undoes any movement since the last step, such as
        /// movement inherited from parent transforms, so the chain trails behind its root.
        /// </summary>
        public override void WillRotate()
        {
            transform.position = _lastPosition;
            transform.rotation = _lastRotation;
        }
    }
}

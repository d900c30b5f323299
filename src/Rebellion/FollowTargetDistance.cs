/*
 * Keeps this object trailing the target. At 5 units or more it jumps to FollowDistance short of
 * the target along the line between them. Between FollowDistance and 5 it moves toward the target
 * at speed units per second, and nearer than FollowDistance it stays put.
 */
using UnityEngine;

namespace Rebellion
{
    public class FollowTargetDistance : MonoBehaviour
    {
        [Header("跟随对象")] public Transform Target;
        public float FollowDistance = 2f;
        public float speed = 1;
        void LateUpdate()
        {
            if (!Target)
                return;
            Vector3 m_targetPos = Target.position;
            Vector3 m_pos = transform.position;
            float m_dis = Vector3.Distance(m_targetPos, m_pos);
            Vector3 m_sub = m_targetPos - m_pos;
            m_sub.Normalize();
            // With FollowDistance 2, at distance 6 it lands 2 units away; at 3 it moves speed
            // times the frame time closer.
            if (m_dis>=maxDis)
            {
                m_pos = m_targetPos - m_sub * FollowDistance;
            }
            else  if (m_dis>FollowDistance)
            {
                m_pos += m_sub *speed * Time.deltaTime;
            }

            transform.position = m_pos;
        }

        /// <summary>
        /// Static, so every instance shares this snap distance.
        /// </summary>
        static float maxDis = 5;
    }
}

/*
 * Holds one optional target point. ClearPoint only lowers the flag, so GetPoint still returns the
 * last stored point.
 */
using UnityEngine;

namespace Rebellion
{
    public class MoveToPointCmp : MonoBehaviour
    {
        private Vector3 targetPos;
        private bool hasPoint;

        public bool HasPoint()
        {
            return hasPoint;
        }
        public void SetPoint(Vector3 pos)
        {
            targetPos = pos;
            hasPoint = true;
        }

        public Vector3 GetPoint()
        {
            return targetPos;
        }
        public void ClearPoint()
        {
            hasPoint = false;
        }

    }
}

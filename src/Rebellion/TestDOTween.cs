/*
 * On enable, moves the object to Position in one jump of height 10 lasting 0.3 seconds. The tween
 * is given the instance ID so that disabling the object can kill it. A gizmo sphere marks the
 * target point.
 */
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace Rebellion
{
    public class TestDOTween : MonoBehaviour
    {
        public float Strength;
        public int Vibrato;
        public float Randomness;
        public float Angle = 5f;
        public float Duration = 0.15f;
        public Ease Ease = Ease.InOutSine;
        public Vector3 Position;
        private void OnEnable()
        {
            transform.DOJump(Position, 10f, 1, 0.3f).SetId(GetInstanceID());
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawSphere(Position, 0.1f);
        }

        private void OnDisable()
        {
            DOTween.Kill(GetInstanceID());
        }

        void Update()
        {
        }
    }
}

/*
 * Raises Clicked when a pointer click lands inside this object's 2D collider, after the click is
 * mapped to world space and the main camera's x tilt is corrected for.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Rebellion
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class TouchColliderDetector : MonoBehaviour, IPointerClickHandler
    {
        Collider2D _collider;
        Camera _mainCam;
        float _angleTan;

        public event Action Clicked;

        void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _mainCam = Camera.main;
            // Despite its name, tanAngle holds the camera's x rotation in radians; only its
            // tangent is kept.
            float tanAngle = _mainCam.transform.eulerAngles.x * Mathf.Deg2Rad;
            _angleTan = Mathf.Tan(tanAngle);
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            Vector3 wp = _mainCam.ScreenToWorldPoint(eventData.position);
            // Shifts the point in y by the depth gap times the tilt tangent: at a 45° tilt
            // (tangent 1), a z gap of 10 adds 10 to y.
            wp += new Vector3(0, (wp.z - transform.position.z) * _angleTan, 0);
            if (_collider.OverlapPoint(wp)
                && Clicked != null)
            {
                Clicked();
            }
        }
    }
}

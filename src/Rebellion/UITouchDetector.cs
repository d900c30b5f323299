/*
 * Each frame, raises Touched when a touch begins inside this RectTransform's world rectangle.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(RectTransform))]
    public class UITouchDetector : MonoBehaviour
    {
        RectTransform fp_RectTransform;

        public event Action<UITouchDetector> Touched;

        void Awake()
        {
            fp_RectTransform = transform as RectTransform;
        }

        void Update()
        {
            if (Input.touchCount > 0)
            {
                foreach (var t in Input.touches)
                {
                    // Only the first touch in Input.touches is examined, since every path through
                    // the loop body ends in break.
                    if (t.phase != TouchPhase.Began)
                        break;

                    var pos = t.position;
                    var corners = new Vector3[4];
                    fp_RectTransform.GetWorldCorners(corners);
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                    // corners 0 and 2 bound the box; touch positions are in screen pixels and are
                    // compared with these world values directly.
                    if (pos.x < corners[0].x || pos.x > corners[2].x ||
                        pos.y < corners[0].y || pos.y > corners[2].y)
                        break;
                    
                    DetectllClickCallback();
                    break;
                }
            }
        }

        private void DetectllClickCallback()
        {
            if (Touched != null)
            {
                Touched(this);
            }
        }
    }
}

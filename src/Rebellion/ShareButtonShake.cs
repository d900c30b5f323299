/*
 * Wiggles this transform forever: four 0.05 s rotations to 0, -5, 5 and -5 degrees around z, then
 * a one-second pause, then it repeats.
 */
using UnityEngine;

using DG.Tweening;

namespace Rebellion
{
    public class ShareButtonShake : MonoBehaviour
    {
       

        private void Start()
        {
            Tweener t0 = transform.DORotate(new Vector3(0,0,0), 0.05f, RotateMode.Fast);
            Tweener t1 = transform.DORotate(new Vector3(0, 0, -5), 0.05f, RotateMode.Fast);
            Tweener t2 = transform.DORotate(new Vector3(0, 0, 5), 0.05f, RotateMode.Fast);
            Tweener t3 = transform.DORotate(new Vector3(0, 0, -5), 0.05f, RotateMode.Fast);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(t0);
            sequence.Append(t1);
            sequence.Append(t2);
            sequence.Append(t3);
            sequence.AppendInterval(1);
            // SetLoops(-1) repeats the sequence indefinitely, and SetUpdate(true) uses unscaled
            // time, so the shake continues while the game is paused.
            sequence.SetLoops(-1).SetUpdate(true);
        }
    }
}

/*
 * Pulses this transform's scale to 1.1 and back to 1.0, each half taking 0.5 seconds, looping
 * forever.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public sealed class RingAnimation : MonoBehaviour
    {
        private void Start()
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(transform.DOScale(1.1f, 0.5f));
            seq.Append(transform.DOScale(1.0f, 0.5f));
            seq.SetLoops(-1);
        }
    }
}

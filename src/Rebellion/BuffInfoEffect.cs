/*
 * Shows floating text: the text rises 0.5 units over 0.5 s, then its alpha fades from 1 to 0 over
 * 0.2 s. When the sequence ends, Completed fires once and its subscribers are dropped.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class BuffInfoEffect : MonoBehaviour
    {
        TextMesh _textMesh;

        void Awake()
        {
            _textMesh = GetComponent<TextMesh>();
        }

        public void Show(string text)
        {
            _textMesh.text = text;
            var _sequence = DOTween.Sequence();
            _sequence.Append(transform.DOLocalMoveY(transform.localPosition.y + 0.5f, 0.5f, false));
            float _currentAlpha = 1;
            var _currentColor = _textMesh.color;
            // Alpha is reset to 1 first, so a reused label starts fully opaque.
            _currentColor.a = _currentAlpha;
            _textMesh.color = _currentColor;
            _sequence.Append(DOTween.To(() => _currentAlpha, delegate(float alpha)
            {
                // The current color is re-read on every tween step, so only alpha changes and any
                // RGB set elsewhere is kept.
                _currentColor = _textMesh.color;
                _currentColor.a = alpha;
                _textMesh.color = _currentColor;
            }, 0, 0.2f));
            _sequence.onComplete += OnFinish;
        }

        void OnFinish(){
            if (Completed != null)
            {
                Completed();
                // Clearing after the call means each Show needs fresh subscribers.
                Completed = null;
            }
        }

        public event System.Action Completed;
    }
}

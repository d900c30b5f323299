/*
 * Loops the sprite's scale from StartSize to EndSize and its alpha from StartAlpha to EndAlpha
 * over every Cycle seconds, then starts over.
 */
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class WaveEffect : MonoBehaviour
    {
        public Vector2 StartSize = Vector2.zero;
        public Vector2 EndSize = Vector2.one;
        public float StartAlpha = 1f;
        public float EndAlpha;
        public float Cycle = 2;

        SpriteRenderer m_SpriteRenderer;

        float m_TimeElapsed;

        void Awake()
        {
            m_SpriteRenderer = GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Sets the point in the cycle to run from; 1 with Cycle 2 begins at the halfway size and
        /// alpha.
        /// </summary>
        public void SetTimeElapsed(float value)
        {
            m_TimeElapsed = value;
        }

        void Update()
        {

            // Once the time passes Cycle it restarts at 0, dropping the extra fraction.
            if (m_TimeElapsed > Cycle)
            {
                m_TimeElapsed = 0;
            }

            float _lerp = m_TimeElapsed / Cycle;
            Vector2 size = Vector2.Lerp(StartSize, EndSize, _lerp);
            // Assigning a Vector2 makes the scale's z 0.
            m_SpriteRenderer.transform.localScale = size;

            float alpha = Mathf.Lerp(StartAlpha, EndAlpha, _lerp);
            Color color = m_SpriteRenderer.color;
            color.a = alpha;
            m_SpriteRenderer.color = color;

            m_TimeElapsed += Time.deltaTime;
        }
    }
}

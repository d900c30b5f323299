/*
 * Clears the TrailRenderer one frame after the object is enabled and again when it is disabled, so
 * a re-enabled object starts a fresh trail rather than one joined to its old position.
 */
using System.Collections;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(TrailRenderer))]
    public sealed class TrailEffect : MonoBehaviour
    {
        TrailRenderer m_TrailRenderer;

        void Awake()
        {
            m_TrailRenderer = GetComponent<TrailRenderer>();
        }

        void OnEnable()
        {
            StartCoroutine(TrailDisappear());
        }

        IEnumerator TrailDisappear()
        {
            yield return 0;
            m_TrailRenderer.Clear();
        }

        void OnDisable()
        {
            m_TrailRenderer.Clear();
        }
    }
}

/*
 * Tweens per-axis scale multipliers over ScaleDuration seconds with DOTween, relative to the scale
 * captured in Awake. Each setter kills its axis's running tween before starting a new one.
 * OnDisable kills all three, restores the captured scale and resets the multipliers to 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rebellion
{
	public sealed class SizeScaleEffect : MonoBehaviour
	{
		public float ScaleDuration = 0.1f;
		Vector3 m_Scale;

		Tweener _scaleXtweener;
		private float m_XScale = 1;

		public float ScaleX
		{
			get => m_XScale;
			set
			{
				// An equal value returns early so the tween is not restarted; e.g. ScaleX = 2 on a
				// base x of 0.5 tweens x to 1.
				if (m_XScale == value) return;
				m_XScale = value;
				_scaleXtweener?.Kill();
				_scaleXtweener = transform.DOScaleX(m_XScale * m_Scale.x, ScaleDuration);
			}
		}
		
		
		Tweener _scaleYtweener;
		private float m_YScale = 1;

		public float ScaleY
		{
			get => m_YScale;
			set
			{
				if (m_YScale == value) return;
				m_YScale = value;
				_scaleYtweener?.Kill();
				_scaleYtweener = transform.DOScaleY(m_YScale * m_Scale.y, ScaleDuration);
			}
		}
		
		Tweener _scaleZtweener;
		private float m_ZScale = 1;

		public float ScaleZ
		{
			get => m_ZScale;
			set
			{
				if (m_ZScale == value) return;
				m_ZScale = value;
				_scaleZtweener?.Kill();
				_scaleZtweener = transform.DOScaleZ(m_ZScale * m_Scale.z, ScaleDuration);
			}
		}

		
		void Awake()
		{
			m_Scale = transform.localScale;
		}

		void OnDisable()
		{
			_scaleXtweener?.Kill();
			_scaleYtweener?.Kill();
			_scaleZtweener?.Kill();
			
			transform.localScale = m_Scale;

			m_ZScale = m_YScale = m_XScale = 1;
		}
	}
}

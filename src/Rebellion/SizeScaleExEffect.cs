/*
 * On each enable, snaps the scale to StartScale times the Awake scale, then tweens it to EndScale
 * times that scale with the chosen ease.
 */
using UnityEngine;
using DG.Tweening;

namespace Rebellion
{
	using System;


	public class SizeScaleExEffect : MonoBehaviour
	{
		[Range(0, 100)]
		public float StartScale;
		[Range(0, 100)]
		public float EndScale;

		public float Duration;
		public Ease Ease;
	
	    Vector3 mScale;
	    void Awake()
	    {
			mScale = transform.localScale;
	    }
		void OnEnable()
		{
			// The tween is tagged with the instance ID, so a re-enable kills the previous one
			// first.
			DOTween.Kill(GetInstanceID());
			transform.localScale = mScale * StartScale;
			transform.DOScale(mScale * EndScale, Duration).SetEase(Ease).SetId(GetInstanceID());
	    }
	}
}

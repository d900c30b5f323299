/*
 * On enable, if the world X scale is negative, negates the local X scale and toggles the Spine
 * skeleton's FlipX. The mirroring then comes from the skeleton rather than the transform.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineScaleToFlip : MonoBehaviour
{
	void OnEnable()
	{
		var skel = GetComponent<SkeletonAnimation>();
		if (skel && this.transform.lossyScale.x < 0)
		{
			Vector3 scale = this.transform.localScale;
			scale.x = -scale.x;
			this.transform.localScale = scale;
			if (skel.skeleton != null)
			{
				skel.skeleton.FlipX = !skel.skeleton.FlipX;
			}
		}
	}
}

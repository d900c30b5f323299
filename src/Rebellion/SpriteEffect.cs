/*
 * Sprite-based BaseEffect whose SetRadius scales the transform uniformly by the radius itself and
 * logs the value.
 */
using UnityEngine;


namespace Rebellion
{
	public class SpriteEffect : BaseEffect, IFireEmitter
	{
		public float SetRadius(float radius)
		{
			transform.localScale = new Vector3(radius, radius, radius);
			Debug.Log("SpriteEffect set radius:"+radius);
			return radius;
		}
	}
}

/*
 * Keeps a shadow under a followed object each frame. It copies the object's position and rotation,
 * drops it by Height onto z 0, and scales it by the object's z.
 */
using UnityEngine;
namespace Rebellion
{
	public class ShadowCast : MonoBehaviour
	{
		public GameObject FollowedObject;

		public float Height;

		private Vector3 baseScale;

		private void Awake()
		{
			baseScale = base.transform.localScale;
		}

		private void OnDisable()
		{
			Vector3 position = FollowedObject.transform.position;
			position.y -= Height;
			position.z = 0f;
			base.transform.position = position;
		}

		private void Update()
		{
			Vector3 position = FollowedObject.transform.position;
			// z of -1 gives scale 0.8, and z of -1.5 or lower is held at 0.7.
			float scale = 1f + position.z * 0.2f;
			if (scale < 0.7f)
			{
				scale = 0.7f;
			}
			else if (scale > 1f)
			{
				scale = 0f;
			}
			base.transform.localScale = baseScale * scale;
			position.y -= Height;
			position.z = 0f;
			base.transform.position = position;
			base.transform.rotation = FollowedObject.transform.rotation;
		}
	}
}

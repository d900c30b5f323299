/*
 * Bobs the object vertically around a base position on a cosine wave, advancing a fixed angle each
 * frame.
 */
using UnityEngine;

namespace Rebellion
{
	//figure motion
	public class Floating : MonoBehaviour {

		/// <summary>
		/// Angle step per frame, so the speed depends on frame rate: about 2π/0.03 ≈ 209 frames per
		/// cycle.
		/// </summary>
		public float perRadian = 0.03f;
		/// <summary>
		/// The offset stays within ±radius, so ±0.8 by default.
		/// </summary>
		public float radius = 0.8f;
		private float _curRadian = 0f;
		private Vector3 _intiPos;

		void Start () {
			_intiPos = this.transform.position;
		}
		
		void Update () {
			_curRadian += perRadian;
			float offset = Mathf.Cos (_curRadian) * radius;
			transform.position = _intiPos + new Vector3 (0, offset, 0);
		}

		/// <summary>
		/// Moves the center of the bob. The next Update applies it.
		/// </summary>
		public Vector3 BasePosition {
			set { 
				_intiPos = value;
			}
		}
	}
}

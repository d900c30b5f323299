/*
 * Pulses the renderer's local scale between StartSize and EndSize along a sine wave whose period
 * is Cycle seconds; SetTimeElapsed sets the phase.
 */
using UnityEngine;

namespace Rebellion
{
	[RequireComponent(typeof(Renderer))]
	public class OriginWaveEffect : MonoBehaviour {
		public Vector2 StartSize = Vector2.zero;
		public Vector2 EndSize = Vector2.one;
		public float Cycle = 2f;
		
		Renderer rend;
		float delta = 0f;

		void Awake()
		{
			rend = GetComponent<Renderer>();
		}
		

		public void SetTimeElapsed(float timeElapsed)
		{
			delta = timeElapsed;
		}
		
		// Update is called once per frame
		void Update () {
			if (delta > Cycle)
			{
				delta -= Cycle;
			}

			// Midpoint plus sine times half-range: at delta = Cycle/4 the scale is EndSize, at
			// 3*Cycle/4 StartSize; the Vector2 becomes a Vector3 with z 0.
			rend.transform.localScale = (StartSize + EndSize) /2 + Mathf.Sin(delta / Cycle * 2 * Mathf.PI) * (EndSize - StartSize)/2; 
			
			delta += Time.deltaTime;	
		}
	}
}

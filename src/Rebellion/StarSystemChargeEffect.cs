/*
 * Shows the first MoonCount of MoonImages at the matching positions from MoonLocalPositions and
 * hides the rest when UpdateMoonCount is called; setting MoonCount alone changes nothing on
 * screen. When the object is selected in the editor, a green sphere is drawn at each moon position
 * in its local space.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Rebellion
{
	public sealed class StarSystemChargeEffect : MonoBehaviour
	{
		public int MaxMoonBulletCount;
		private int _currentMoonBulletCount;

		public Vector2[] MoonLocalPositions;
		
		public GameObject[] MoonImages;

		public int MoonCount
		{
			get => _currentMoonBulletCount;
			set { _currentMoonBulletCount = value; }
		}		
		
		public void UpdateMoonCount()
		{
			if (MoonImages == null) return;
			// MoonCount must not exceed the length of MoonImages or MoonLocalPositions, or
			// indexing throws.
			for (int i = 0; i < MoonCount; ++i)
			{
				MoonImages[i].SetActive(true);
				MoonImages[i].transform.localPosition = MoonLocalPositions[i];
			}
			for (int i = MoonCount; i < MoonImages.Length; ++i)
			{
				MoonImages[i].SetActive(false);
			}
		}
		
		private void OnDrawGizmosSelected()
		{
			if (MoonLocalPositions == null || MoonLocalPositions.Length == 0) return;
			
			// Makes the gizmo positions local to this transform.
			Gizmos.matrix = transform.localToWorldMatrix;
			
			Gizmos.color = Color.green;
			
			foreach (var localPosition in MoonLocalPositions)
			{
				Gizmos.DrawSphere(localPosition , 0.1f);
			}
		}
	}
}

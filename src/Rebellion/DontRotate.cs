/*
 * Keeps the object's world rotation fixed at identity, so it stays upright even when a parent
 * rotates.
 */
using UnityEngine;
    
namespace Rebellion
{

	public class DontRotate : MonoBehaviour
	{
		private Transform _trans;

		private void Start()
		{
			this._trans = base.transform;
		}

		private void Update()
		{
			if (this._trans != null)
			{
				this._trans.rotation = Quaternion.identity;
			}
		}
	}
}

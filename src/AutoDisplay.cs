using System;
using UnityEngine;

public class AutoDisplay : MonoBehaviour
{
	public event Action<AutoDisplay> BecameVisible;

	public event Action<AutoDisplay> BecameInvisible;

	/// <summary>
	/// Both callbacks set the active state first, so handlers see the new state.
	/// </summary>
	private void OnBecameInvisible()
	{
		this.gameObject.SetActive(false);
		if (null != BecameInvisible)
		{
			BecameInvisible(this);
		}
	}

	private void OnBecameVisible()
	{
		this.gameObject.SetActive(true);
		if (null != BecameVisible)
		{
			BecameVisible(this);
		}
	}
}

using System;
using UnityEngine;

public class AutoDisplay : MonoBehaviour
{
	public event Action<AutoDisplay> BecameVisible;

	public event Action<AutoDisplay> BecameInvisible;

	/// <summary>
	/// Both callbacks set the children's active state first, so handlers see the new state.
	/// The object itself stays active so its renderer keeps receiving visibility callbacks.
	/// </summary>
	private void OnBecameInvisible()
	{
		this.SetChildrenActive(false);
		if (null != BecameInvisible)
		{
			BecameInvisible(this);
		}
	}

	private void OnBecameVisible()
	{
		this.SetChildrenActive(true);
		if (null != BecameVisible)
		{
			BecameVisible(this);
		}
	}

	private void SetChildrenActive(bool active)
	{
		foreach (Transform child in this.transform)
		{
			child.gameObject.SetActive(active);
		}
	}
}

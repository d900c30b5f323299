/*
 * Forwards each ammo consumption count to the ConsumeAmmoEvent subscriber; with no subscriber the
 * count is dropped.
 */
using System;
using UnityEngine;

namespace Rebellion.Item
{
	public class AmmoMeterCmp : MonoBehaviour
	{
		public Action<int> ConsumeAmmoEvent;

		public void Consume(int count)
		{
			if (ConsumeAmmoEvent != null)
			{
				ConsumeAmmoEvent(count);
			}
		}
	}
}

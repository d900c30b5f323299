/*
 * Base for weapon parts. Awake caches the WeaponController on the same object, so subclasses
 * overriding Awake must call base.Awake.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 武器に必要なコンポーネント
	/// </summary>
	public abstract class WeaponComponent : MonoBehaviour
	{
		protected WeaponController weaponController;

		protected virtual void Awake()
		{
			weaponController = GetComponent<WeaponController>();
		}
	}
}

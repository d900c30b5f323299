/*
 * On a bullet's death, calls OnBulletFinish on every IModifierEventSource attached to it, then
 * runs the base death with dropItem always true.
 */
using UnityEngine;

namespace Rebellion
{
	public sealed class BulletDieCmp : DeathComponent
	{
		public override void Die(BulletData data = null, Unit2 killer = null, bool dropItem = true)
		{
			if (!controller || controller.Data.IsActive)
			{
				return;
			}
			IModifierEventSource[] components = GetComponents<IModifierEventSource>();
			for (int i = 0; i < components.Length; i++)
			{
				components[i].OnBulletFinish(controller.Data);
			}
			base.Die(data, killer, true);
		}
	}
}

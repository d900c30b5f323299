/*
 * Creates a bullet and runs its setup in order: load prefab, launch, start. It then renders the
 * bullet and adds it to the shared bullet list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Battle
{
	public class ProjectileSpawner
	{
		private string prefabName = "";
		public void FireBullet(Building attacker, Building target, Vector32 from, Vector32 to)
		{
			Projectile a = null;
			a = new Bullet2();
			a.LoadPrefab(prefabName);
			// Launch must come before OnStart, because OnStart uses the flight time that Launch
			// computes.
			a.Launch(attacker, target, from, to);
			a.OnStart();
			if (a != null)
			{
				a.Render(0f);
				a.StartInterpolation();
				GameState.Bullets.Add(a);
			}
		}

		private void RemoveBullet(Projectile projectile)
		{
			GameState.Bullets.Remove(projectile);
		}

		private void Configure()
		{
		}
	}
}

/*
 * Magic tower type: armor 50, sell price 1, and an attack range of 6 plus 1 or 2 drawn from the
 * shared game random.
 */
using System;
using UnityEngine;

namespace Rebellion.Battle
{
	public class MagicTower : Tower2
	{
		public MagicTower()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnAttack();
			Notify("Prefabs/Tower", this);
			
			name = "magicstand";
		}

		public override void Update()
		{
			base.Update();
		}

		public override void OnAttack()
		{
			SetArmor(Fixed.FromInteger(50L));
			AttackRange = Fixed.Sum(Fixed.FromInteger(6L), GameState.Random.Range(1, 3));
			SellPrice = Fixed.FromInteger(1L);
		}
	}
}

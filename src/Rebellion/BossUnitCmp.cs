/*
 * Builds the boss's own unit data from its config id, storing the team and scaling health for game
 * mode.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Rebellion
{
	public class BossUnitCmp : UnitComponent,
		IBulletTarget
	{
		public UnitKind2 Type;

		public UnitKind Team;

		[InspectorText("血量")] public int Health;

		/// <summary>
		/// 初始化单位属性
		/// </summary>
		public void Init(int id)
		{
			SetUnit(id, Team);
		}

		/// <summary>
		/// 按ID设置部队属性
		/// </summary>
		public void SetUnit(int id, UnitKind team)
		{
            Team = team;
			Unit2 unit = new Unit2(id, Type, team);

            if (Health > 0)
            {
                int bossHealth = Health;
                if (GameController.Instance.GameMode == GameMode.Hard)
                {
                    // Hard mode doubles health, so a Health of 500 becomes 1000. A Health of zero
                    // or below adds no health component.
                    bossHealth *= 2;
                }	
                unit.AddComponent(new Health2(bossHealth));
            }

            controller.Data = unit;

			controller.Init(unit);
		}
	}
}

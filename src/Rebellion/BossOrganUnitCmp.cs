/*
 * Builds the unit data for a boss organ from its config id, then loads its named abilities from a
 * config file. Unlike the boss version, Init passes Team without reassigning it.
 */
using UnityEngine;

namespace Rebellion
{
	[RequireComponent(typeof(UnitController))]
	public class BossOrganUnitCmp : UnitComponent,
		IBulletTarget
	{
		public string AbilityFile;
		public string[] Abilities;

		public UnitKind2 Type;

		public UnitKind Team;

		[InspectorText("血量")] public int Health;

		/// <summary>
		/// 初始化单位属性
		/// </summary>
		/// <param name="id">数据配置序号</param>
		public void Init(int id)
		{
			SetUnit(id, Team);
		}

		/// <summary>
		/// 按ID设置部队属性
		/// </summary>
		public void SetUnit(int id, UnitKind team)
		{
			Unit2 unit = new Unit2(id,Type, team);

			// A Health2 component is added only for a positive Health, and contact damage is
			// always zero.
			if (Health > 0)
			{
				unit.AddComponent(new Health2(Health));
			}
			unit.AddComponent(new ContactDamage2(0));

			controller.Data = unit;

			// Data is assigned before controller.Init, and abilities load only after both steps.
			controller.Init(unit);

			LoadAbilities();
		}

		private void LoadAbilities()
		{
			// Nothing loads without a file name or an AbilityCmp. Each listed name creates an
			// Ability3 from the entry of the same name.
			if (string.IsNullOrEmpty(AbilityFile))
			{
				return;
			}
			AbilityCmp abilityCmp = GetComponent<AbilityCmp>();
			if (!abilityCmp)
			{
				return;
			}

			var tempsAbilities = ConfigManager.Instance.GetAbilities(AbilityFile);

			foreach (var prefabName in Abilities)
			{
				Rebellion.Abilities.Ability3 ability = new Rebellion.Abilities.Ability3(prefabName, tempsAbilities[prefabName], controller.Data, -1);

				abilityCmp.AddAbility(ability);
			}
		}
	}
}

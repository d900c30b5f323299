/*
 * Drives hero selection in the basement by the Operator value. ShowView taps the hero whose id
 * matches HeroId, and SelectHero presses the select button and then waits for the hero to spawn.
 * Any other operator returns without completing.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class HeroSelectStep : GuideOperator
	{
		private int heroId;

		private string operatorName;

		public HeroSelectStep(KeyValue data)
			: base(data)
		{
			heroId = data["HeroId"].GetInt();
			operatorName = data["Operator"].Value;
		}

		public override void Execute()
		{
			string op = operatorName;
			if (!(op == "ShowView"))
			{
				if (!(op == "SelectHero"))
				{
					return;
				}
			}
			else
			{
				TapHeroInView();
				return;
			}
			ConfirmSelection();
		}

		private void TapHeroInView()
		{
			foreach (Transform item in BasementController.Instance.transform.Find("Hero"))
			{
				SelectHero selectHero = item.GetComponent<SelectHero>();
				if (selectHero.HeroId != heroId)
				{
					continue;
				}
				selectHero.TapHero();
				break;
			}
			// Completes whether or not a matching hero was found.
			Complete();
		}

		private void ConfirmSelection()
		{
			// Subscribes before clicking, so a spawn raised during the click is still caught.
			UnitSpawnMgr.Instance.HeroSpawned += OnHeroSpawned;
			BasementController.Instance.GetComponentInChildren<SelectHeroWindow>().OnSelectClicked();
		}

		private void OnHeroSpawned(Unit2 hero)
		{
			UnitSpawnMgr.Instance.HeroSpawned -= OnHeroSpawned;
			Unit2 heroEntity = GameController.Instance.HeroEntity;
			// Marks the hero Undead and registers it under the hero target name that TeleportStep
			// looks up.
			heroEntity.AddStatus(UnitState2.Undead);
			GameGuide.Instance.AddTarget("hero", GuideTargetType.Hero, heroEntity.GetController().gameObject);
			Complete();
		}
	}
}

/*
 * Waits for one game event, chosen by the Event value, and completes the step when it fires.
 * Execute subscribes a handler to the matching source, and each handler unsubscribes itself before
 * calling Complete, so a subscription completes the step once. An event name that matches no case
 * subscribes nothing, so the step is never completed here.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class EventWaitStep : GuideOperator
	{
		private string eventName;

		public EventWaitStep(KeyValue data)
			: base(data)
		{
			global::KVLib.KeyValue keyValue = data["Event"];
			eventName = keyValue.Value;
		}

		public override void Execute()
		{
			switch (eventName)
			{
			case "OnHeroPickWeapon":
			{
				HeroWeaponCmp heroWeapon = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
				heroWeapon.OnWeaponChanged += OnWeaponPicked;
				break;
			}
			case "OnHeroOpenChest":
			{
				GameObject chestTarget = GameGuide.Instance.GetTarget("chest");
				ChestController component = chestTarget.GetComponent<ChestController>();
				component.UnlockStarted += OnChestUnlocked;
				break;
			}
			case "OnHeroClearCreep":
				UnitSpawnMgr.Instance.CreepsCleared += OnCreepsCleared;
				break;
			case "OnHeroEnterMap":
				GameController.Instance.MapEntered += OnMapEntered;
				break;
			case "OnHeroLeaveBasement":
			{
				GameObject portalTarget = GameGuide.Instance.GetTarget("basementprotal");
				// If the basementprotal target is absent, nothing is subscribed and the step waits
				// without completing.
				if ((bool)portalTarget)
				{
					portalTarget.GetComponent<Protal>().TeleportEvent += OnLeaveBasement;
				}
				break;
			}
			}
		}

		private void OnChestUnlocked(ChestController chest)
		{
			chest.UnlockStarted -= OnChestUnlocked;
			Complete();
		}

		private void OnWeaponPicked(global::Rebellion.Item.WeaponItem weapon)
		{
			GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>().OnWeaponChanged -= OnWeaponPicked;
			Complete();
		}

		private void OnCreepsCleared()
		{
			UnitSpawnMgr.Instance.CreepsCleared -= OnCreepsCleared;
			Complete();
		}

		private void OnMapEntered()
		{
			GameController.Instance.MapEntered -= OnMapEntered;
			Complete();
		}

		private void OnLeaveBasement(UnitController unit)
		{
			// The target is looked up again rather than stored; if it is gone by now, only the
			// unsubscribe is skipped.
			GameObject target = GameGuide.Instance.GetTarget("basementprotal");
			if ((bool)target)
			{
				target.GetComponent<Protal>().TeleportEvent -= OnLeaveBasement;
			}
			Complete();
		}
	}
}

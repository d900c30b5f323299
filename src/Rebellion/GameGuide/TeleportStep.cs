/*
 * Sends the hero target through a named portal and completes at once, without waiting for the
 * teleport. The teleport callback destroys the basement and despawns the stored hero unit,
 * clearing the reference.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class TeleportStep : GuideOperator
	{
		private string portalName;

		public TeleportStep(KeyValue data)
			: base(data)
		{
			portalName = data["Protal"].Value;
		}

		public override void Execute()
		{
			GameObject target = GameGuide.Instance.GetTarget(portalName);
			Protal portal = target.GetComponent<Protal>();
			// Plain assignment replaces any handler already set on the portal.
			portal.TeleportEvent = RemoveBasementHero;
			UnitController hero = GameGuide.Instance.GetTarget("hero").GetComponent<UnitController>();
			portal.OnPickUp(hero);
			Complete();
		}

		private static void RemoveBasementHero(UnitController unit)
		{
			Object.Destroy(BasementController.Instance.gameObject);
			HeroCmp heroCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroCmp>();
			Unit2 heroUnit = heroCmp.HeroUnit;
			if (heroUnit != null)
			{
				TrashMan.despawn(heroUnit.GetController().gameObject);
				heroCmp.HeroUnit = null;
			}
		}
	}
}

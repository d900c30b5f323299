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
			// The data key is spelled "Protal", and the table must use that exact key.
			portalName = data["Protal"].Value;
		}

		public override void Execute()
		{
			GameObject target = GameGuide.Instance.GetTarget(portalName);
			Protal component = target.GetComponent<Protal>();
			// Plain assignment replaces any TeleportEvent handlers already on this portal.
			component.TeleportEvent = RemoveBasementHero;
			UnitController component2 = GameGuide.Instance.GetTarget("hero").GetComponent<UnitController>();
			component.OnPickUp(component2);
			// The step completes as soon as OnPickUp returns.
			Complete();
		}

		private static void RemoveBasementHero(UnitController unit)
		{
			Object.Destroy(BasementController.Instance.gameObject);
			HeroCmp heroCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroCmp>();
			Unit2 heroUnit = heroCmp.HeroUnit;
			// The basement may have no hero unit to despawn.
			if (heroUnit != null)
			{
				TrashMan.despawn(heroUnit.GetController().gameObject);
				heroCmp.HeroUnit = null;
			}
		}
	}
}

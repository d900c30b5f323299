/*
 * Makes a unit follow the hero instead of picking targets. Init clears the target and turns off
 * search. Startup aims at the current hero and retargets on every hero spawn. On entering a
 * Destination room the unit drops both subscriptions and kills itself through DeathComponent.
 */
using UnityEngine;

namespace Rebellion
{
	//死神
	public class GrimReaperCmp : UnitComponent,IInitializable
	{
		public void Startup()
		{
			var cmp = GetComponent<AimTargetCmp>();
			cmp.CurrentTarget = GameController.Instance.HeroEntity;
			UnitSpawnMgr.Instance.HeroSpawned += CreateTargetEvent;
		}

		public void Init(Unit2 nUnit)
		{
			GameController.Instance.MapEntered += AreaPass;
			//严格的说 不应该被修改的 应该只在被敌人攻击的情况下才会有反击
			var aim = GetComponent<AimTargetCmp>();
			aim.CurrentTarget = null;    //禁止选择目标
			aim.SearchEnabled = false;
		}

		private void CreateTargetEvent(Unit2 target)
		{
			var cmp = GetComponent<AimTargetCmp>();
			cmp.CurrentTarget = target;
		}

		private void AreaPass()
		{
			var info = MapSystem.Instance2.Maps.CurrentRoom;
			if (info.Kind == MapCellType.Destination)  //到达关卡终点后
			{
				GameController.Instance.MapEntered -= AreaPass;
				UnitSpawnMgr.Instance.HeroSpawned -= CreateTargetEvent;
				// Die with defaults: no bullet, no attacker, and the animation plays if the model
				// has one.
				GetComponent<DeathComponent>().Die();
			}
		}
	}
}

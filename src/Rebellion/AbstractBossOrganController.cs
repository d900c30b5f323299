using System;
using System.Collections.Generic;
using Promises;
using UnityEngine;

namespace Rebellion
{

	[RequireComponent(typeof(DeathComponent))]
	[RequireComponent(typeof(BossOrganUnitCmp))]
	public abstract class AbstractBossOrganController : MonoBehaviour, ScriptHost
	{
		public int Id;
		protected ModelSpineCmp SpineModel;
		protected DeathComponent DieComp;
		protected BossOrganUnitCmp UnitCmp;
		protected DamageInfo DamageSource;

		//用列表便于查技能是否对应某个技能
		protected readonly List<BossOrganAbility> Abilities = new List<BossOrganAbility>(4);

		// 衍生类设置BOSS
		public abstract BossController Boss { get; set; }

		/// <summary>
		/// 技能个数
		/// </summary>
		public abstract int AbilityCount();

		/// <summary>
		/// 死亡
		/// </summary>
		public DeathComponent Die2
		{
			get
			{
				return DieComp;
			}
		}

		/// <summary>
		/// 对应BOSS的通讯组建
		/// </summary>
		public BossOrganUnitCmp Unit
		{
			get
			{
				return UnitCmp;
			}
		}

        public virtual DamageInfo Source
        {
            get
            {
				return DamageSource;
			}
		}

		/// <summary>
		/// Each subclass needs methods Ability0 to Ability(n-1) that match BossOrganAbility.
		/// CreateDelegate throws when one is absent. The list index becomes the organ-local ability
		/// number.
		/// </summary>
		protected virtual void Awake()
		{
			//将所有技能方法添加到技能队列
			for (int i = 0; i < AbilityCount(); i++)
			{
				//获取方法的委托
				var d = Delegate.CreateDelegate(typeof(BossOrganAbility), this, "Ability" + i);
				//添加到技能队列
				Abilities.Add(d as BossOrganAbility);
			}

			SpineModel = GetComponent<ModelSpineCmp>();
			DieComp = GetComponent<DeathComponent>();
			DieComp.Died += OnOrganDeath;
			UnitCmp = GetComponent<BossOrganUnitCmp>();
		}

		protected virtual void Start()
		{
             // Unit data is created here, so Invincible only works after this has run.
             UnitCmp.Init(Id);
        }

		/// <summary>
		/// 通过技能序号使用BOSS技能
		/// </summary>
		public IPromise2 UseAbility(int index)
		{
			//通过使用委托来进行技能方法调用
			return Abilities[index].Invoke();
		}

		/// <summary>
		/// 死亡
		/// </summary>
		protected virtual void OnOrganDeath(Unit2 unit)
		{

		}
			 
		/// <summary>
		/// 使器官不受伤害
		/// </summary>
		public virtual void Invincible(bool invincible)
		{
			if (invincible)
			{
				UnitCmp.Controller.Data.AddStatus(UnitState2.DamageImmue);
				
			}
			else
			{
				UnitCmp.Controller.Data.RemoveStatus(UnitState2.DamageImmue);
		    }
        }
    }
}

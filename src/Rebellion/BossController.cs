/*
 * Top-level boss behaviour that links its organs and runs their abilities. Start hands each organ
 * a back-reference, initialises the unit and, 0.1 seconds later, makes every organ invincible.
 * UseAbility maps boss-wide ability ids onto organs, and ExecuteAbilityLoop plays AbilityGroups in
 * order with random pauses between groups. On death, HandleDeath raises Died once, stops this
 * boss's coroutines, clears bullets, records the kill and drops loot and flasks.
 */
using System;
using System.Collections.Generic;
using Promises;
using UnityEngine;

namespace Rebellion
{
	/// <summary>
	/// 负责boss行为的最高级部件
	/// </summary>
	[RequireComponent(typeof(DeathComponent))]
	[RequireComponent(typeof(BossUnitCmp))]
	public abstract class BossController : MonoBehaviour, ScriptHost
	{
		public int Id;
		/// <summary>
		/// Subclasses fill this array before Start runs, because LinkOrgans and AllOrgansInvincible
		/// loop over it.
		/// </summary>
		protected AbstractBossOrganController[] Organs;

		public string Name;
		public Action<AbstractBossOrganController, BossEventType> CustomEvent;
		/// <summary>
		/// Each row is one group of boss-wide ability ids that are fired together by UseAbility.
		/// </summary>
		protected int[][] AbilityGroups;
		public bool Dead;
		public bool IsAwake;
		public event Action<BossController> Died;
		public Room Map;

		protected BossUnitCmp UnitCmp;

		protected float AbilityCooldown;
		protected float WakeupDelay;

		public abstract Health2 Stats { get; }

		public abstract IPromise2 Wakeup();
		public abstract Vector3 OriginPosition();

		protected abstract bool TryHandleDrop(Vector2 position, Vector3 offset);
		
		public AbstractBossOrganController[] OrganList
		{
			get{ return Organs; }
		}
		public UnitController PlayerUnit
		{
			get
			{
				// Gives the hero's controller only when a hero exists and its IsActive is false;
				// otherwise the result is null.
				Unit2 hero = GameController.Instance.HeroEntity;
				if (hero != null && !hero.IsActive)
				{
					return hero.GetController();
				}
				return null;
			}
		}
		
		/// <summary>
		/// 让boss不受伤害.
		/// Boss Invincible.
		/// </summary>
		public bool AllOrgansInvincible
		{
			set
			{
				foreach (var organ in Organs)
				{
					organ.Invincible(value);
				}
			}
		}

		/// <summary>
		/// 帮助boss组织相互通信的工具类
		/// Unit component.
		/// </summary>
		public BossUnitCmp Unit
		{
			get
			{
				return UnitCmp;
			}
		}

		protected virtual void Awake()
		{
			DeathComponent dieCmp = GetComponent<DeathComponent>();
			dieCmp.Died += HandleDeath;

			UnitCmp = GetComponent<BossUnitCmp>();

			// When a summon gets the kill, achievement 100 is set to 1, but only if its count is
			// still below 1, so the save happens once.
			dieCmp.KilledBy += delegate(Unit2 victim, Unit2 killer)
			{
				if (killer != null && killer.Kind == UnitKind2.Summon)
				{
					PlayerData playerData = ModuleLocator.Get<PlayerData>();
					if (playerData.GetOrCreateAchievement(100).Count < 1)
					{
						Dictionary<int, int> achievements = new Dictionary<int, int>();
						achievements.Add(100, 1);
						playerData.SetAchievements(achievements, null);
					}
				}
			};
		}

		protected virtual void Start()
		{
			// Organs get their Boss reference before the unit is set up.
			LinkOrgans();
			UnitCmp.Init(Id);
			// The delayed call runs on MapSystem, so StopAllCoroutines on this boss does not
			// cancel it.
			MapSystem.Instance2.StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.1f, delegate
			{
				AllOrgansInvincible = true;
			}));
		}

		protected void LinkOrgans()
		{
			foreach (var organ in Organs)
			{
				organ.Boss = this;
			}
		}

		/// <summary>
		/// 用指定技能  
		/// </summary>
		/// <param name="abilityIds"> 指定技能ID.</param>
		public IPromise2 UseAbility(params int[] abilityIds)
		{
			var promises = new List<IPromise2>();

			// Boss-wide ids count through the organs in array order. With organs of 3 and 2
			// abilities, id 4 is not below 3, becomes 1, and runs ability 1 of the second organ.
			// An id at or past the total matches no organ and is skipped.
			foreach (var ability in abilityIds)
			{
				var abiId = ability;

				foreach (var organ in Organs)
				{
					var count = organ.AbilityCount();

					if (abiId < count)
					{
						promises.Add(organ.UseAbility(abiId));
						break;
					}

					abiId -= count;
				}
			}

			// The returned promise settles once every started organ ability has settled; ids that
			// matched nothing add nothing.
			return Promise.WhenAll(promises);
		}

		/// <summary>
		/// 用ID选技能
		/// Use abilities which ID are given from AbilityGroups array.
		/// </summary>
		/// <param name="index">技能集位置 ID of AbilityGroups. </param>
		/// <param name="minDelay">最小时延 Min time delay of next ability. </param>
		/// <param name="maxDelay">最大时延 Max time delay of next ability. </param>
		/// <param name="onBegin">技能完成后回调 </param>
		/// <param name="loopBody">等待期间检查的条件 </param>
		/// <param name="onIterationEnd">每轮结束回调 </param>
		/// <param name="onFinished">结束回调，出错时为false </param>
		protected void ExecuteAbilityLoop(int index, float minDelay, float maxDelay, ConditionDelegate onBegin, ConditionDelegate loopBody, ConditionDelegate onIterationEnd, Action<bool> onFinished)
		{
			// Each round plays one group and then calls this method again with the next index. The
			// loop ends with onFinished(true) once the index passes the last group or Dead is set.
			// A failed group calls onFinished(false) and does not continue.
			if (!Dead && index < AbilityGroups.Length)
			{
				UseAbility(AbilityGroups[index]).AndThen(delegate
				{
					// The pause before the next group is a random value between minDelay and
					// maxDelay, drawn after the current group completes.
					float seconds = UnityEngine.Random.Range(minDelay, maxDelay);
					if(onBegin != null)
					onBegin();
					// When loopBody is given, the wait can end early once it holds; without it,
					// the full pause is used.
					if(loopBody != null)
					StartCoroutine(CoroutineExtensions.YieldWaitUntilOrTimeout(this, seconds, loopBody, delegate
					{
						if (onIterationEnd != null)
							onIterationEnd();
						int nextIndex = index + 1;
						index = nextIndex;
						ExecuteAbilityLoop(nextIndex, minDelay, maxDelay, onBegin, loopBody, onIterationEnd, onFinished);
					}));
					else 
					StartCoroutine(CoroutineExtensions.YieldDelay(this, seconds, delegate
					{
						if (onIterationEnd != null)
							onIterationEnd();
						int nextIndex = index + 1;
						index = nextIndex;
						ExecuteAbilityLoop(nextIndex, minDelay, maxDelay, onBegin, loopBody, onIterationEnd, onFinished);
					}));
				}, delegate(Exception exception)
				{
					if (onFinished != null)
					{
						onFinished(false);
					}
				});
			}
			else if (onFinished != null)
			{
				onFinished(true);
			}
		}

		public void StopUseAbilityByOrder()
		{
			// Stops the ability loop, since its waits run as coroutines on this component.
			StopAllCoroutines();
		}

		protected virtual void HandleDeath(Unit2 unit)
		{
			// Died is cleared after being raised, so its subscribers hear of the death only once.
			if (this.Died != null)
			{
				this.Died(this);
				this.Died = null;
			}
			StopAllCoroutines();

			// Setting Dead makes any later ExecuteAbilityLoop call end instead of playing another
			// group.
			Dead = true;

			Singleton<UnitSpawnRoot>.Instance.KillBulletsOfType(UnitCmp.Team);

			DropRandomLoot();

			if (unit.Rank == 50003)
			{

				Debug.Log("杀死了boss，Id = " + 51003);
				CollectionManager collectionManager = ModuleLocator.Get<CollectionManager>();
				collectionManager.IncrementCreep(51003);
				collectionManager.SubmitPendingCreeps();
			}
			else
			{
				Debug.Log("杀死了boss，Id = " + unit.Rank);
				ModuleLocator.Get<CollectionManager>().IncrementCreep(unit.Rank);
			}
						GameController.Instance.ClearAllCreep();

			// Three life flasks are dropped at the boss's position.
			for (int i = 0; i < 3; i++) //掉落治疗器
			MapSystem.Instance2.DropItemManager.DropLifeFlask(this.transform.position, 0);
		}

		public void ShowProtal()
		{
			if (MapSystem.Instance2.ChapterIndex == GameConfig.ConfigInt01) return;
			GameObject portal = AssetBundles.AssetBundleManager.GetRecycledGameObject("item/protal3", true);
			//实体传送门
			portal.transform.position = transform.position;
			portal.transform.parent = MapSystem.Instance2.MapParent.transform;
		}

		public AbstractBossOrganController Organ(int index)
		{
			return Organs[index];
		}

		public virtual void InitSettings(){}

		public virtual void InitDropItem()
		{
			var map = MapSystem.Instance2;
			// Gold is rolled from chapter, region and route type, where Daily mode uses the Daily
			// route and every other mode uses Boss.
			RouteType type = GameController.Instance.GameMode == GameMode.Daily ? RouteType.Daily : RouteType.Boss;
			int gold = ConfigManager.Instance.Coins.RollCoins(map.ChapterIndex, map.RegionIndex, type);
			int ammo = 3;
			Unit.Controller.Data.AddComponent(new GoldStat(gold));
			Unit.Controller.Data.AddComponent(new AmmoStat(ammo));
			// The stats are refreshed after the new gold and ammo components are added.
			Unit.Controller.UpdateProperty(StatType.Gold);
			Unit.Controller.UpdateProperty(StatType.Ammo);
		}

		public void DropItem(Vector2 position, Vector3 offset, float spreadX, float spreadY)
		{
			GoldStat gold = Unit.Controller.Data.FindComponent<GoldStat>();
			AmmoStat ammo = Unit.Controller.Data.FindComponent<AmmoStat>();
			// Coins spawn only for a positive gold amount, and ten ammo drops follow whenever an
			// AmmoStat with a value above -1 is present.
			if (gold != null && gold.Value > 0)
			{
				MapSystem.Instance2.DropItemManager.SpawnSpreadCoins(position, gold.Value, offset, spreadX, spreadY);
			}
			if (ammo != null && ammo.Value > -1)
			{
				for (int i = 0; i < 10; i++)
				{
					MapSystem.Instance2.DropItemManager.DropAmmo(position, offset, 0);
				}
			}
		}

		public void DropItem(Vector2 position)
		{
			GoldStat gold = Unit.Controller.Data.FindComponent<GoldStat>();
			AmmoStat ammo = Unit.Controller.Data.FindComponent<AmmoStat>();
			if (gold != null && gold.Value > 0)
			{
				MapSystem.Instance2.DropItemManager.SpawnCoins(position, gold.Value);
			}
			if (ammo != null && ammo.Value > -1)
			{
				for (int i = 0; i < 10; i++)
				{
					MapSystem.Instance2.DropItemManager.DropAmmo(position, 0);
				}
			}
		}

		/// <summary>
		/// 血坛掉落
		/// </summary>
		protected void DropRandomLoot()
		{
			// In the chapter equal to GameConfig.ConfigInt01 no loot drops; ShowProtal skips that
			// chapter too.
			if (MapSystem.Instance2.ChapterIndex == GameConfig.ConfigInt01) return;

			var area = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds;
			Vector2 center = area.center;
			Vector3 weaponOffset = new Vector3(UnityEngine.Random.Range(-2, 2),
				UnityEngine.Random.Range(-0.5f, 0.5f), -30);
			Vector3 ornamentOffset = new Vector3(UnityEngine.Random.Range(-2, 2),
				UnityEngine.Random.Range(-0.5f, 0.5f), -30);
			// A weapon is chosen 80% of the time and an ornament 20%. Passing force as true makes
			// the chosen drop always happen.
			float[] weights = { 0.8f, 0.2f };
			int index = global::Utils.RandomHelper.WeightedIndex(weights);
			switch (index)
			{
				case 0:
					TryDropWeapon(center, weaponOffset, true);
					break;
				case 1:
					TryDropOrnament(center, ornamentOffset, true);
					break;
			}
		}

		/// <summary>
		/// 一半概率掉武器，其中一成为低品质
		/// </summary>
		private bool TryDropWeapon(Vector2 position, Vector3 offset, bool force = false)
		{
			// The non-short-circuit | always draws the roll, but force true makes it irrelevant.
			if (UnityEngine.Random.Range(0f, 1f) < 0.5f | force)
			{
				float[] weights = { 0.9f, 0.1f };
				switch (global::Utils.RandomHelper.WeightedIndex(weights))
				{
					case 0:
						GameController.Instance.DropWeaponByChapter(position, offset);
						break;
					case 1:
						// In the 10% case the subclass may handle the drop. If TryHandleDrop
						// returns false, a chapter weapon drops instead.
						if (!TryHandleDrop(position, offset))
						{
							GameController.Instance.DropWeaponByChapter(position, offset);
						}
						break;
				}

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// 概率掉落饰品
		/// </summary>
		private bool TryDropOrnament(Vector2 position, Vector3 offset, bool force = false)
		{
			if (UnityEngine.Random.Range(0f, 1f) < 0.7f | force)
			{
				// The first entry returned by PickOrnaments(0, 1, 0) is dropped.
				OrnamentData ornament = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0];
				MapSystem.Instance2.DropItemManager.DropOrnament(position, ornament.Id, offset);
				return true;
			}

			return false;
		}
	}
}

/*
 * Applies one daily challenge rule to a running game. It gives an ability, loaded from the daily
 * ability config, to spawned units of chosen kinds, and it runs a configured factory at chosen
 * game moments. Start builds handler delegates into per-event cache lists, then subscribes each
 * cached delegate to the matching UnitSpawnMgr or GameController event. Each factory run may
 * return a callback, which is held in PendingActions. Release unsubscribes the same cached
 * delegates, runs and drops the pending callbacks, and empties every cache, so Start and Release
 * are meant to run once each, in that order.
 */
using System;
using System.Collections.Generic;
using KVLib;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
	public class DailyChallengeElement
	{
		public delegate void ActionCallback();
		/// <summary>
		/// Called each time a chosen moment fires; the ActionCallback it returns is stored for
		/// Release, and a null result is not stored.
		/// </summary>
		public delegate DailyChallengeElement.ActionCallback ActionFactory2();

		//act moment
		[Flags]
		public enum ChallengeMoments
		{
			None = 0,
			/// <summary>
			/// Each member is a single bit, so moments combine with |; for example
			/// OnEnterMap|OnBossDie is 2|16 = 18.
			/// </summary>
			OnEnterMap = 1 << 1,
			OnEnterChapter = 1 << 2,
			OnCreateChapter = 1 << 3,
			OnBossDie = 1 << 4,
			OnStartDailyChallenge = 1 << 5,
			OnFinishDailyChallenge = 1 << 6,
			OnFinishChapter = 1 << 7,
			OnFinishMap = 1 << 9,
			OnCreateDailyChallenge = 1 << 10,
		}

		//type
		[Flags]
		public enum TargetTypes
		{
			None = 0,
			/// <summary>
			/// Single-bit values combine; Hero|Boss is 2|8 = 10, and each set bit selects one spawn
			/// handler in InitUnitSpawnedAction.
			/// </summary>
			Monster = 1 << 0,
			Hero = 1 << 1,
			Pet = 1 << 2,
			Boss = 1 << 3,
		}

		/// <summary>
		/// Config path passed with AbilityName to ConfigManager.GetAbility to fetch the ability's
		/// key values.
		/// </summary>
		public const string AbilitySourcePath = "Daily/daily_abilities";

		public int Id { get; private set; }	//ID
		public string Name { get; private set; }	//名称
		public DailyChallengeElement.TargetTypes TargetType { get; private set; }	//战斗单位类型
		public string AbilityName { get; private set; }	//增加的Ability
		public DailyChallengeElement.ChallengeMoments Moments { get; private set; }	//Ability触发的时间点
		public DailyChallengeElement.ActionFactory2 ActionFactory { get; private set; }

		/// <summary>
		/// The caches keep the exact delegate instances that were subscribed, because a lambda can
		/// only be unsubscribed through the same instance; UnRegAbility walks these lists to detach
		/// them.
		/// </summary>
		List<System.Action<Unit2>> m_UnitSpawnActionCache = new List<System.Action<Unit2>>();
		List<System.Action> m_onEnterMapCache = new List<System.Action>();
		List<System.Action<int, int>> m_onEnterChapterCache = new List<System.Action<int, int>>();
		/// <summary>
		/// Handlers for GameController.ChapterLoaded, filled when the OnCreateChapter moment is
		/// set.
		/// </summary>
		List<System.Action<int, int>> m_onUpdateChapterCache = new List<System.Action<int, int>>();
		List<System.Action<int, int>> m_onFinishChapterCache = new List<System.Action<int, int>>();
		List<System.Action<BossController>> m_onBossDieCache = new List<System.Action<BossController>>();
		List<System.Action> m_onStartDailyChallengeCache = new List<System.Action>();
		List<System.Action> m_onFinishDailyChallengeCache = new List<System.Action>();
		List<System.Action> m_onFinishMapCache = new List<System.Action>();
		List<System.Action> m_onCreateDailyChallengeCache = new List<System.Action>();

		/// <summary>
		/// Callbacks returned by ActionFactory, run in order and discarded by Release; stays null
		/// unless InitActTime found both a factory and a moment.
		/// </summary>
		public List<DailyChallengeElement.ActionCallback> PendingActions { get; private set; }

		public DailyChallengeElement(int id, string name, DailyChallengeElement.TargetTypes type, string abilityName, DailyChallengeElement.ChallengeMoments actMoment, DailyChallengeElement.ActionFactory2 onDailyElementActive)
		{
			this.Id = id;
			this.Name = name;
			this.TargetType = type;
			this.AbilityName = abilityName;
			this.ActionFactory = onDailyElementActive;
			this.Moments = actMoment;
		}

		public static bool HasFlag(DailyChallengeElement.ChallengeMoments value, DailyChallengeElement.ChallengeMoments flag)
		{
			// True only when every bit of flag is set, so a None flag always matches; with value
			// 10 (Hero|Boss), flag Hero gives 10&2 = 2, true, and Monster gives 10&1 = 0, false.
			return (value & flag) == flag;
		}

		public static bool HasFlag(DailyChallengeElement.TargetTypes value, DailyChallengeElement.TargetTypes flag)
		{
			return (value & flag) == flag;
		}

		/// <summary>
		/// The order matters: the two init methods fill the caches that
		/// RunUnitAbilityOnDailyChallenge subscribes. Calling Start again without Release adds
		/// second copies and subscribes each handler twice.
		/// </summary>
		public void Start()
		{
			Debug.Log("Run " + Name);
			InitUnitSpawnedAction();
			InitActTime();
			RunUnitAbilityOnDailyChallenge();
		}

		void InitUnitSpawnedAction()
		{
			// Without an ability name or any target type, no spawn handler is built.
			if (!string.IsNullOrEmpty(AbilityName)
			    && TargetType != DailyChallengeElement.TargetTypes.None)
			{
				// Fetched once; every handler below builds its own Ability3 per unit from this
				// shared KeyValue.
				KeyValue keyValue = ConfigManager.Instance.GetAbility(AbilitySourcePath, AbilityName);

				if (HasFlag(TargetType, DailyChallengeElement.TargetTypes.Hero))
				{
					System.Action<Unit2> heroSpawnAction = (unit) =>
					{
						// Each handler filters on unit kind because UnitSpawned is raised for any
						// spawned unit.
						if (unit.Kind == UnitKind2.Hero)
						{
							AbilityCmp abilityCmp = unit.GetSceneComponent<AbilityCmp>();
							Ability3 ability = new Ability3(AbilityName, keyValue, unit, -1);
							if (abilityCmp != null){
								abilityCmp.AddAbility(ability);
							}
						}
					};

					m_UnitSpawnActionCache.Add(heroSpawnAction);
					// The hero may already exist when the challenge starts, so the handler is also
					// applied to the current HeroEntity at once; only this branch checks
					// AbilityCmp for null.
					heroSpawnAction(GameController.Instance.HeroEntity);
				}

				if (HasFlag(TargetType, DailyChallengeElement.TargetTypes.Monster))
				{
					System.Action<Unit2> monsterSpawnAction = (unit) =>
					{
						if (unit.Kind == UnitKind2.Creep)
						{
							AbilityCmp abilityCmp = unit.GetSceneComponent<AbilityCmp>();
							Ability3 ability = new Ability3(AbilityName, keyValue, unit, -1);
							abilityCmp.AddAbility(ability);
						}
					};
					m_UnitSpawnActionCache.Add(monsterSpawnAction);
				}

				if (HasFlag(TargetType, DailyChallengeElement.TargetTypes.Pet))
				{
					System.Action<Unit2> petSpawnAction = (unit) =>
					{
						if (unit.Kind == UnitKind2.Pet)
						{
							AbilityCmp abilityCmp = unit.GetSceneComponent<AbilityCmp>();
							Ability3 ability = new Ability3(AbilityName, keyValue, unit, -1);
							abilityCmp.AddAbility(ability);
						}
					};
					m_UnitSpawnActionCache.Add(petSpawnAction);

					// An existing pet is taken from the hero's HeroCmp and given the ability at
					// once; if there is none, only later spawns get it.
					var pet = GameController.Instance.HeroEntity.GetSceneComponent<HeroCmp>().HeroUnit;
					if (pet != null)
					{
						petSpawnAction(pet);
					}
				}

				if (HasFlag(TargetType, DailyChallengeElement.TargetTypes.Boss))
				{
					System.Action<Unit2> bossSpawnAction = (unit) =>
					{
						// Boss targets cover both Boss and BossOrgan units.
						if (unit.Kind == UnitKind2.Boss
						    || unit.Kind == UnitKind2.BossOrgan)
						{
							AbilityCmp abilityCmp = unit.GetSceneComponent<AbilityCmp>();
							Ability3 ability = new Ability3(AbilityName, keyValue, unit, -1);
							abilityCmp.AddAbility(ability);
						}
					};
					m_UnitSpawnActionCache.Add(bossSpawnAction);
				}
			}
		}

		void RegAbility()
		{
			// Reached only from moment handlers, which InitActTime registers only after creating
			// PendingActions.
			DailyChallengeElement.ActionCallback res = ActionFactory();
			if (res == null)
				return;

			PendingActions.Add(res);
		}

		void InitActTime()
		{
			// With no factory or no moment, PendingActions stays null and no moment handler is
			// registered.
			if (ActionFactory != null && Moments != DailyChallengeElement.ChallengeMoments.None)
			{

				PendingActions = new List<DailyChallengeElement.ActionCallback>();
				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnCreateChapter))
				{
					// OnCreateChapter is hooked to ChapterLoaded through this cache.
					m_onUpdateChapterCache.Add(OnCreateChapter);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnEnterChapter))
				{
					m_onEnterChapterCache.Add(OnEnterChapter);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnEnterMap))
				{
					// Events without arguments take RegAbility directly; events with arguments use
					// the wrapper methods at the end of the class, which drop them.
					m_onEnterMapCache.Add(RegAbility);
				}
				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnBossDie))
				{
					m_onBossDieCache.Add(OnBossDie);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnStartDailyChallenge))
				{
					m_onStartDailyChallengeCache.Add(RegAbility);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnFinishDailyChallenge))
				{
					m_onFinishDailyChallengeCache.Add(RegAbility);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnFinishChapter))
				{
					m_onFinishChapterCache.Add(OnFinishedChapter);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnFinishMap))
				{
					m_onFinishMapCache.Add(RegAbility);
				}

				if (HasFlag(Moments, DailyChallengeElement.ChallengeMoments.OnCreateDailyChallenge))
				{
					m_onCreateDailyChallengeCache.Add(RegAbility);
				}
			}
		}

		/// <summary>
		/// Moments map to events as filled above; note that OnStartDailyChallenge uses
		/// FightTimeRecorded, OnFinishMap uses CreepsCleared and OnCreateDailyChallenge uses
		/// DailyChallengeStarted.
		/// </summary>
		void RunUnitAbilityOnDailyChallenge()
		{
			//激活单位
			foreach (var proxy in m_UnitSpawnActionCache)
			{
				UnitSpawnMgr.Instance.UnitSpawned += proxy;
			}

			//激活行为
			foreach (var proxy in m_onEnterMapCache)
			{
				GameController.Instance.MapEntered += proxy;
			}

			foreach (var proxy in m_onEnterChapterCache)
			{
				GameController.Instance.ChapterEntered += proxy;
			}

			foreach (var proxy in m_onUpdateChapterCache)
			{
				GameController.Instance.ChapterLoaded += proxy;
			}
			foreach (var proxy in m_onFinishChapterCache)
			{
				GameController.Instance.ChapterCleared += proxy;
			}

			foreach (var proxy in m_onBossDieCache)
			{
				UnitSpawnMgr.Instance.BossDefeated += proxy;
			}

			foreach (var proxy in m_onStartDailyChallengeCache)
			{
				GameController.Instance.FightTimeRecorded += proxy;
			}

			foreach (var proxy in m_onFinishDailyChallengeCache)
			{
				GameController.Instance.DailyChallengeFinished += proxy;
			}

			foreach (var proxy in m_onFinishMapCache)
			{
				UnitSpawnMgr.Instance.CreepsCleared += proxy;
			}

			foreach (var proxy in m_onCreateDailyChallengeCache)
			{
				GameController.Instance.DailyChallengeStarted += proxy;
			}
		}

		public void Release()
		{
			// Must run before the caches are cleared below, because UnRegAbility finds the
			// subscribed delegates through them; clearing first would leave them attached.
			UnRegAbility();

			if (PendingActions != null)
			{
				// Each callback a factory returned is run once, in the order its moment fired,
				// then the list is dropped.
				for (int i = 0; i < PendingActions.Count; i++)
				{
					PendingActions[i]();
				}
				PendingActions.Clear();
				PendingActions = null;
			}

			m_UnitSpawnActionCache.Clear();
			m_onEnterMapCache.Clear();
			m_onEnterChapterCache.Clear();
			m_onUpdateChapterCache.Clear();
			m_onFinishChapterCache.Clear();
			m_onBossDieCache.Clear();
			m_onStartDailyChallengeCache.Clear();
			m_onFinishDailyChallengeCache.Clear();
			m_onFinishMapCache.Clear();
			m_onCreateDailyChallengeCache.Clear();
		}

		void UnRegAbility()
		{
			// Removes the same instances added in RunUnitAbilityOnDailyChallenge, event by event.
			foreach (var proxy in m_UnitSpawnActionCache)
			{
				UnitSpawnMgr.Instance.UnitSpawned -= proxy;
			}

			foreach (var proxy in m_onEnterMapCache)
			{
				GameController.Instance.MapEntered -= proxy;
			}

			foreach (var proxy in m_onEnterChapterCache)
			{
				GameController.Instance.ChapterEntered -= proxy;
			}

			foreach (var proxy in m_onUpdateChapterCache)
			{
				GameController.Instance.ChapterLoaded -= proxy;
			}

			foreach (var proxy in m_onFinishChapterCache)
			{
				GameController.Instance.ChapterCleared -= proxy;
			}

			foreach (var proxy in m_onBossDieCache)
			{
				UnitSpawnMgr.Instance.BossDefeated -= proxy;
			}

			foreach (var proxy in m_onStartDailyChallengeCache)
			{
				GameController.Instance.FightTimeRecorded -= proxy;
			}

			foreach (var proxy in m_onFinishDailyChallengeCache)
			{
				GameController.Instance.DailyChallengeFinished -= proxy;
			}

			foreach (var proxy in m_onFinishMapCache)
			{
				UnitSpawnMgr.Instance.CreepsCleared -= proxy;
			}

			foreach (var proxy in m_onCreateDailyChallengeCache)
			{
				GameController.Instance.DailyChallengeStarted -= proxy;
			}
		}

		/// <summary>
		/// These wrappers fit the (int, int) and BossController event signatures; they ignore their
		/// arguments and just call RegAbility.
		/// </summary>
		void OnCreateChapter(int currChapter, int currMap)
		{
			RegAbility();
		}

		void OnEnterChapter(int currChapter, int currMap)
		{
			RegAbility();
		}

		void OnBossDie(BossController boss)
		{
			RegAbility();
		}

		void OnFinishedChapter(int currChapter, int currMap)
		{
			RegAbility();
		}

	}
}

/*
 * Holds the runtime record of one game unit: its id, rank, team, owner, kind flags, attack-style
 * flags, status flags and a dictionary of stat components keyed by exact runtime type. Flag
 * queries and edits are plain bitwise operations on the enum fields. Scene-side lookups go through
 * the InstanceIdRegistry singleton keyed by Id, so Id must be set before any of them can find the
 * unit's MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
	public sealed class Unit2
	{
		public Unit2(int rank, UnitKind2 kind, UnitKind team)
		{
			this.Rank = rank;
			this.Kind = kind;
			this.Team = team;
			// Created once here; ClearComponents empties it but never replaces it.
			this.components = new Dictionary<Type, StatBase>();
		}

		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public int Rank
		{
			get
			{
				return this.rank;
			}
			set
			{
				this.rank = value;
			}
		}

		public Unit2 Owner
		{
			get
			{
				return this.owner;
			}
			private set
			{
				this.owner = value;
			}
		}

		public bool IsActive
		{
			get
			{
				return this.isActive;
			}
			set
			{
				this.isActive = value;
			}
		}

		public UnitKind Team
		{
			get
			{
				return this.team;
			}
			set
			{
				this.team = value;
			}
		}

		public UnitKind2 Kind
		{
			get
			{
				return this.kind;
			}
			private set
			{
				this.kind = value;
			}
		}

		public TargetFlag AttackStyles
		{
			get
			{
				return this.attackStyles;
			}
			private set
			{
				this.attackStyles = value;
			}
		}

		public UnitState2 Statuses
		{
			get
			{
				return this.statuses;
			}
			private set
			{
				this.statuses = value;
			}
		}

		public bool IsMelee
		{
			get
			{
				return (this.AttackStyles & TargetFlag.Melee) != TargetFlag.None;
			}
			// Only the Melee bit changes, so any other attack styles already set are kept.
			set
			{
				if (value)
				{
					this.AttackStyles |= TargetFlag.Melee;
				}
				else
				{
					this.AttackStyles &= ~TargetFlag.Melee;
				}
			}
		}

		public void SetOwner(Unit2 owner)
		{
			this.Owner = owner;
		}

		public void ClearComponents()
		{
			if (this.components != null)
			{
				this.components.Clear();
			}
		}

		public bool IsCombatant()
		{
			// Any overlap counts: a Kind of Boss alone returns true, and a Kind that has none of
			// these five bits returns false.
			UnitKind2 combatKinds = UnitKind2.Hero | UnitKind2.Creep | UnitKind2.Pet | UnitKind2.Boss | UnitKind2.BossOrgan;
			return (this.Kind & combatKinds) != UnitKind2.None;
		}

		public bool HasStatus(UnitState2 status)
		{
			// True if any bit of the mask is set, so a combined mask needs only one match, and
			// None always gives false.
			return (this.Statuses & status) != 0;
		}

		public void AddStatus(UnitState2 status)
		{
			this.Statuses |= status;
		}

		public void RemoveStatus(UnitState2 status)
		{
			this.Statuses &= ~status;
		}

		public void ReplaceStatus(UnitState2 oldStatus, UnitState2 newStatus)
		{
			// Clearing before setting matters: if both masks share a bit, it ends up set; the
			// reverse order would drop that shared bit.
			this.Statuses &= ~oldStatus;
			this.Statuses |= newStatus;
		}

		public bool HasAttackStyle(TargetFlag style)
		{
			return (this.AttackStyles & style) != TargetFlag.None;
		}

		public void ClearStatuses()
		{
			this.Statuses = UnitState2.None;
		}

		public T FindComponent<T>() where T : class, StatBase
		{
			StatBase result;
			// On a miss TryGetValue leaves result null, so callers get null. The key is typeof(T)
			// exactly, so a component stored under a subclass type is not found through its base
			// type.
			this.components.TryGetValue(typeof(T), out result);
			return (T)((object)result);
		}

		public void AddComponent(StatBase component)
		{
			// Dictionary.Add throws on a second component of the same runtime type, and a null
			// component fails at GetType.
			this.components.Add(component.GetType(), component);
		}

		public T GetOrAddComponent<T>() where T : class, StatBase, new()
		{
			StatBase component;
			if (this.components.TryGetValue(typeof(T), out component))
			{
				return (T)((object)component);
			}
			// The new instance is exactly of type T, so its GetType key matches the typeof(T)
			// lookup above on later calls.
			component = Activator.CreateInstance<T>();
			this.components.Add(component.GetType(), component);
			return (T)((object)component);
		}

		public bool IsTargetAllowed(UnitKind team, TargetTeam targetTeam)
		{
			// The given team is compared with this unit's own Team. None and Both accept either
			// side, and any other value is rejected.
			switch (targetTeam)
			{
			case TargetTeam.None:
				return true;
			case TargetTeam.Both:
				return true;
			case TargetTeam.Friend:
				return team == this.Team;
			case TargetTeam.Enemy:
				return team != this.Team;
			default:
				return false;
			}
		}

		public bool IsAnyKindOf(UnitKind2 kind)
		{
			// None acts as a wildcard, and IsNotKindOf below returns the exact opposite for every
			// input, None included.
			return kind == UnitKind2.None || (this.Kind & kind) != UnitKind2.None;
		}

		public bool IsNotKindOf(UnitKind2 kind)
		{
			return kind != UnitKind2.None && (this.Kind & kind) == UnitKind2.None;
		}

		public bool HasAnyAttackStyle(TargetFlag style)
		{
			// Unlike HasAttackStyle, None here counts as a match rather than a miss.
			return style == TargetFlag.None || (this.AttackStyles & style) != TargetFlag.None;
		}

		public T GetSceneComponent<T>() where T : MonoBehaviour
		{
			MonoBehaviour monoBehaviour = Singleton<InstanceIdRegistry>.Instance.GetItem(this.Id);
			// Null when no scene object is registered under this Id.
			if (monoBehaviour == null)
			{
				return null;
			}
			return monoBehaviour.GetComponent<T>();
		}

		public T GetOrAddSceneComponent<T>() where T : MonoBehaviour
		{
			MonoBehaviour monoBehaviour = Singleton<InstanceIdRegistry>.Instance.GetItem(this.Id);
			if (monoBehaviour == null)
			{
				return null;
			}
			T t = monoBehaviour.GetComponent<T>();
			// The Unity bool test is used, so a missing component makes this false and a new one
			// is added to the same GameObject.
			if (!t)
			{
				t = monoBehaviour.gameObject.AddComponent<T>();
			}
			return t;
		}

		/// <summary>
		/// GetSceneComponent under the names that the UI code calls.
		/// </summary>
		public T GetComponent<T>() where T : MonoBehaviour
		{
			return GetSceneComponent<T>();
		}

		public T GetCmp<T>() where T : MonoBehaviour
		{
			return GetSceneComponent<T>();
		}

		/// <summary>
		/// Kind under the names that the guide and basement code read.
		/// </summary>
		public UnitKind2 TargetType
		{
			get { return this.Kind; }
		}

		public UnitKind2 Category
		{
			get { return this.Kind; }
		}

		/// <summary>
		/// The scene object of this unit, which runs its coroutines; null when the registry has none.
		/// </summary>
		public MonoBehaviour GetMonoBehaviour()
		{
			return Singleton<InstanceIdRegistry>.Instance.GetItem(this.Id);
		}

		public UnitController GetController()
		{
			return Singleton<InstanceIdRegistry>.Instance.GetItem<UnitController>(this.Id);
		}

		/// <summary>
		/// The controller, which updates the unit's stats, under the name the upgrade table calls.
		/// </summary>
		public UnitController GetPropertyHandler()
		{
			return GetController();
		}

		/// <summary>
		/// The dead mark (IsActive, set by DeathComponent.Die) under the name the game-over window
		/// reads: a dead hero keeps the result taken at its death instead of its own data.
		/// </summary>
		public bool isOldBadge => IsActive;

		private int id;

		private int rank;

		private Unit2 owner;

		private bool isActive;

		private UnitKind team;

		private UnitKind2 kind;

		private TargetFlag attackStyles;

		private UnitState2 statuses;

		private Dictionary<Type, StatBase> components;
	}
}

/*
 * Keeps a scene object's game-side unit data in step with its components. Awake caches the
 * modifier, visual and model components, and Init binds the unit and hands it to every
 * IInitializable on the object. UpdateProperty recomputes one stat at a time by passing the stat's
 * base value and type through the modifier component and writing the result back. State calls
 * forward to the unit's status set and then notify listeners. Changing the owner raises modifier
 * events around the swap, and per-object context values live in a dictionary that is only created
 * when first needed.
 */
using System.Collections;
using System.Collections.Generic;
using Rebellion.Abilities;
using Unity;
using UnityEngine;
using DG.Tweening;

namespace Rebellion 
{

	/// <summary>
	/// Acts as the bridge between the unit data, which holds stats and statuses, and the components
	/// on the same game object. It also serves as a destroy listener and as a bullet event target.
	/// </summary>
	public sealed class UnitController : MonoBehaviour, IDestroyListener, IBulletEvents
	{
		/// <summary>
		/// Created only by the first SetContext call, so the read and remove methods must accept a
		/// null dictionary.
		/// </summary>
		private Dictionary<string, object> _customContexts;
		private Unit2 _entity;

		[HideInInspector]
	    public Vector2 bornPos;
		[HideInInspector]
	    public int BornMapIndex = -1;

		/// <summary>
		/// Both fields are set in Awake; _hasCalculator caches the null test so UpdateProperty can
		/// return early without a modifier component.
		/// </summary>
		private UnitModifierCmp _unitModifierCmp;
		private bool _hasCalculator = false;

		public Unit2 Owner
		{
			get { return _entity.Owner; }
			// The order matters. Remove events fire while the old owner is still set, because
			// OnRemoveAbility builds its context from Owner. Add events fire after SetOwner, so
			// they see the new owner. Clearing the owner with null raises neither event and leaves
			// the team unchanged. Setting an owner when there was none raises only the add event.
			set
			{
				if (_entity.Owner != null && value != null)
					OnRemoveAbility();
				_entity.SetOwner(value);
                if (value != null)
                {
                    OnAddAbility();
                    // The unit joins the new owner's team, so an owned unit always ends on the
                    // same side as its owner.
                    _entity.Team = value.Team;
                }
			}
		}

		public Unit2 Data{
			get { return _entity; }
			set{ _entity = value; }
		}

		/// <summary>
		/// The same unit as Data, under the name that the unit components read.
		/// </summary>
		public Unit2 Unit{
			get { return _entity; }
		}

		public UnitModifierCmp Modifier{ get{ return _unitModifierCmp;} }

		public event System.Action<UnitState2> StateChanged;

		IHeroVisual[] _styleFeedbacks;
		ModelCmp _modelCmp;

		/// <summary>
		/// Registers this instance at wake-up; OnDestroy removes it again using the same instance
		/// id that Init writes into the unit.
		/// </summary>
		void Awake()
		{
			Singleton<InstanceIdRegistry>.Instance.AddItem(this);

			// These lookups run once, so components added to the object after Awake are not seen
			// by UpdateProperty, UpdateState or SetVisible.
			_unitModifierCmp = GetComponent<UnitModifierCmp> ();
			_hasCalculator = _unitModifierCmp != null;
			_styleFeedbacks = GetComponents<IHeroVisual>();
			_modelCmp = GetComponent<ModelCmp>();
		}

		void OnDestroy()
		{
			Singleton<InstanceIdRegistry>.Instance.RemoveItem(GetInstanceID());
			// Drops every subscriber so handlers cannot keep holding references after the object
			// is gone.
			StateChanged = null;
		}

		/// <summary>
		/// Must run before the stat and state methods, which all dereference the bound unit. The
		/// unit's Id becomes the Unity instance id, which ties the data to this scene object.
		/// </summary>
		public void Init(Unit2 entity)
		{
			_entity = entity;
			_entity.Id = GetInstanceID();

            // Every component on the object that implements IInitializable gets the same unit in
            // turn.
            var comps = GetComponents<IInitializable>();
			foreach (var comp in comps)
			{
				comp.Init(entity);
			}
		}

		public T GetProperty<T>() where T : class, StatBase
		{
			return _entity.FindComponent<T>();
		}

		/// <summary>
		/// Does nothing unless a UnitModifierCmp was found in Awake. Each case takes a base value
		/// from the stat component, runs it through UpdateIntProperty or UpdateFloatProperty with
		/// the stat type, and writes the output to the live field. The base is read and never
		/// written, so repeated calls start from the same value. Types that match no case are
		/// ignored.
		/// </summary>
		public void UpdateProperty(StatType PropertyType)
		{
			if (!_hasCalculator)
			{
				return;
			}

			switch (PropertyType)
			{
				case StatType.MoveSpeed:
					{
						var pro = _entity.FindComponent<Speed2>();
						if (pro == null)
						{
							break;
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.Base, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}

				case StatType.Damage:
					{
						var pro = _entity.FindComponent<Damage2>();
						if (pro == null)
						{
							break;
						}
						// Before modifiers are applied, the base damage is refreshed from the
						// weapon in slot 0. A later weapon change therefore takes effect on the
						// next recalculation.
						WeaponCmp weaponCmp = this.GetComponent<WeaponCmp>();
						if (weaponCmp != null)
						{
							var weaponActivePPM = weaponCmp.GetWeapon(0);
							if(weaponActivePPM != null )
							{
								pro.Base = weaponActivePPM.Damage;
							}
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.Base, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}

				case StatType.CritChance:
					{
						int critChance = 0;
						WeaponCmp weaponCmp = this.GetComponent<WeaponCmp>();
						if (weaponCmp != null)
						{
							var weaponActivePPM = weaponCmp.GetWeapon(0);
							if(weaponActivePPM != null )
							{
								// The weapon's crit chance is added after modifiers, so modifiers
								// do not scale it. For example, a modified value of 15 and a
								// weapon chance of 5 give a chance of 20.
								critChance = weaponActivePPM.WeaponData.CritChance;
							}
						}
						var pro = _entity.FindComponent<CritStats>();
						if (pro == null)
						{
							break;
						}
						
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Chance = modifier + critChance;
						break;
					}

				case StatType.CritMultiplier:
					{
						CritStats pro = _entity.FindComponent<CritStats>();

						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.ChanceCap, PropertyType, out modifier);
						pro.Multiplier = modifier;
						break;
					}

				case StatType.CritMultiplierBonus:
					{
						CritStats pro = _entity.FindComponent<CritStats>();

						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.ChanceBonus, PropertyType, out modifier);
						pro.MultiplierBonus = modifier;
						break;
					}
				case StatType.Primary:
					{
						var pro = _entity.FindComponent<PrimaryStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}
				case StatType.PrimaryRate:
					{
						var pro = _entity.FindComponent<PrimaryStats>();
						if (pro == null)
						{
							break;
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.BaseRate, PropertyType, out modifier);
						pro.Rate = modifier;
						break;
					}
				case StatType.PrimaryOffset:
					{
						var pro = _entity.FindComponent<PrimaryStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseOffset, PropertyType, out modifier);
						pro.Offset = modifier;
						break;
					}
				case StatType.Secondary:
					{
						var pro = _entity.FindComponent<SecondaryStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}
				case StatType.SecondaryBonus:
					{
						var pro = _entity.FindComponent<SecondaryStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Cap, PropertyType, out modifier);
						pro.Bonus = modifier;
						break;
					}
				case StatType.NotifyingFloat:
					{
						var pro = _entity.FindComponent<NotifyingFloatStat>();
						if (pro == null)
						{
							break;
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}
				case StatType.Extended:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}
				case StatType.ExtendedBonus:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Cap, PropertyType, out modifier);
						pro.Bonus = modifier;
						break;
					}
				case StatType.ExtendedScale:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.BaseScale, PropertyType, out modifier);
						pro.Scale = modifier;
						break;
					}
				case StatType.ExtendedShift:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Offset, PropertyType, out modifier);
						pro.Shift = modifier;
						break;
					}
				case StatType.ExtendedLevel:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Tier, PropertyType, out modifier);
						pro.Level = modifier;
						break;
					}
				case StatType.ExtendedCharge:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Stack, PropertyType, out modifier);
						pro.Charge = modifier;
						break;
					}
				case StatType.ExtendedCeiling:
					{
						var pro = _entity.FindComponent<ExtendedStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseCharge, PropertyType, out modifier);
						pro.Ceiling = modifier;
						break;
					}
				case StatType.Reserve:
					{
						var pro = _entity.FindComponent<ReserveStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
						pro.Value = modifier;
						break;
					}
				case StatType.ReserveBonus:
					{
						var pro = _entity.FindComponent<ReserveStats>();
						if (pro == null)
						{
							break;
						}
						int modifier;
						_unitModifierCmp.UpdateIntProperty(pro.Cap, PropertyType, out modifier);
						pro.Bonus = modifier;
						break;
					}
				case StatType.ReserveScale:
					{
						var pro = _entity.FindComponent<ReserveStats>();
						if (pro == null)
						{
							break;
						}
						float modifier;
						_unitModifierCmp.UpdateFloatProperty(pro.BaseScale, PropertyType, out modifier);
						pro.Scale = modifier;
						break;
					}
				case StatType.MaxHp:
				{
					// This case returns rather than breaks when the stat is missing. The effect is
					// the same, because nothing follows the switch.
					Health2 pro = _entity.FindComponent<Health2>();
					if (pro == null)
						return;

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.Armor, PropertyType, out modifier);

					// Raising the maximum leaves current health alone, while lowering it clamps
					// current health. For example, with Max 100 and Current 80, a result of 120
					// gives Max 120 with Current still 80, and a result of 60 gives Max 60 and
					// Current 60.
					if (modifier > pro.Max)
					{
						pro.Max = modifier;
					}
					else
					{
						pro.Max = modifier;
						if (pro.Current > modifier)
						{
							pro.Current = modifier;
						}
					}
					break;
				}
				case StatType.Armor:
				{
                    ArmorStats pro = _entity.FindComponent<ArmorStats>();
					if (pro == null)
						return;

                    int modifier;
                    _unitModifierCmp.UpdateIntProperty(pro.BaseArmor, PropertyType, out modifier);

					// Unlike health, a higher maximum also refills armor to full. For example,
					// with MaxArmor 50 and ArmorValue 30, a result of 70 sets both to 70. A result
					// of 40 sets the maximum to 40 and keeps the value at 30.
					if (modifier > pro.MaxArmor)
					{
						pro.MaxArmor = modifier;
						pro.ArmorValue = modifier;
					} else {
						pro.MaxArmor = modifier;
                        if (pro.ArmorValue > modifier)
                        {
							pro.ArmorValue = modifier;
						}
					}
					// The scene armor component reacts after the clamp. If armor is below its
					// maximum, such as 30 of 40, BreakArmor runs. A full armor with a maximum of 0
					// triggers OnArmorBecomeZero instead. Full armor with a maximum above 0
					// triggers neither call.
					if (pro.ArmorValue < pro.MaxArmor)
					{
						var armor = _entity.GetSceneComponent<ArmorCmp> ();
			            if (armor)
			            {
			                armor.BreakArmor();
			            }
					}
					else if (pro.MaxArmor == 0)
					{
						var armor = _entity.GetSceneComponent<ArmorCmp> ();
						if (armor)
			            {
							armor.OnArmorBecomeZero();
			            }
					}
					break;
				}
				case StatType.TempArmor:
				{
					var pro = _entity.FindComponent<ArmorTempStats>();
					if (pro == null)
						return;

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseTempArmor, PropertyType, out modifier);
					pro.MaxTempArmor = modifier;
					break;
				}
				case StatType.FloatValue:
				{
					FloatStat pro = _entity.FindComponent<FloatStat>();

					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.HundredBase:
				{
					// GetOrAddComponent creates the stat if it is absent, so these cases always
					// produce a value, even on units built without that stat.
					HundredBaseStat pro = _entity.GetOrAddComponent<HundredBaseStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.Gold:
				{
					GoldStat pro = _entity.FindComponent<GoldStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.IntPair:
				{
					IntPairStat pro = _entity.GetOrAddComponent<IntPairStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.PrimaryBonus:
				{
					PrimaryStats pro = _entity.FindComponent<PrimaryStats>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.Cap, PropertyType, out modifier);
					pro.Bonus = modifier;
					break;
				}
				case StatType.BulletSpeedMultiplier:
				{
					var pro = _entity.FindComponent<BulletSpeedMultiplier2>();
					if (pro == null)
						break;

					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.Base, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.HundredChain:
				{
					HundredChainStat pro = _entity.GetOrAddComponent<HundredChainStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.DamageAlleviation:
				{
					DamageAlleviation2 pro = _entity.GetOrAddComponent<DamageAlleviation2>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.Base, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.DamageReduction:
				{
					DamageReduction pro = _entity.GetOrAddComponent<DamageReduction>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.Base, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.Scale:
				{
					var pro = _entity.FindComponent<ScaleStats>();
					if (pro == null)
						break;

					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseScale, PropertyType, out modifier);
					pro.Scale = modifier;
					break;
				}
				case StatType.ZeroInt:
				{
					ZeroIntStat pro = _entity.GetOrAddComponent<ZeroIntStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.Ammo:
				{
					AmmoStat pro = _entity.FindComponent<AmmoStat>();

					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.ModelScale:
				{
					var pro = _entity.FindComponent<ZeroFloatStat>();
					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;

					// The scale is uniform, so a result of 1.2 tweens the transform to (1.2, 1.2,
					// 1.2). The DOTween tween lasts 0.5 seconds and starts after a 0.1 second
					// delay.
					Vector3 size = new Vector3(modifier, modifier, modifier);
					this.transform.DOScale(size,0.5f).SetDelay(0.1f);
					break;
				}
				case StatType.Multiplier:
				{
					var pro = _entity.FindComponent<MultiplierStat>();
					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.NotifyingValue:
				{
					var pro = _entity.FindComponent<NotifyingStat2>();
					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.SearchRange:
				{
					var pro = _entity.FindComponent<NotifyingBoostStat>();
					// The weapon's search radius in slot 0 becomes the base before modifiers.
					// Without a weapon component, the existing base is kept and the unit kind is
					// logged.
					WeaponCmp weaponCmp = this.GetComponent<WeaponCmp>();
					if (weaponCmp != null)
					{
						var weaponActivePPM = weaponCmp.GetWeapon(0);
						if (weaponActivePPM != null)
						{
							pro.BaseValue = weaponActivePPM.SearchRadius;
						}
					}
					else
					{
						Debug.Log("WeaponCmp is null " + _entity.Kind);
					}
					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.AttackSpeed:
				{
					var pro = _entity.FindComponent<AttackSpeedStat>();
					if (pro == null)
						break;
					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Value = modifier;
					break;
				}
				case StatType.StunChance:
				{
					var pro = _entity.FindComponent<StunStats>();
					if (pro == null)
						break;
					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseValue, PropertyType, out modifier);
					pro.Chance = modifier;
					break;
				}
				case StatType.StunScale:
				{
					var pro = _entity.FindComponent<StunStats>();
					if (pro == null)
						break;
					float modifier;
					_unitModifierCmp.UpdateFloatProperty(pro.BaseScale, PropertyType, out modifier);
					pro.Scale = modifier;
					break;
				}
				case StatType.HeadShotChance:
				{
					var pro = _entity.FindComponent<HeadShotStats>();
					if (pro == null)
						break;
					int modifier;
					_unitModifierCmp.UpdateIntProperty(pro.BaseChance, PropertyType, out modifier);
					pro.Chance = modifier;
					// The bonus chance is reset on every recalculation, so it only holds what is
					// added between recalculations.
					pro.BonusChance = 0;
					break;
				}

				case StatType.BodyDamage:
				{
					var pro = _entity.FindComponent<BodyDamage>();
					if (pro != null)
					{
						float mecValue;
						_unitModifierCmp.UpdateFloatProperty(pro.Base, PropertyType, out mecValue);
						pro.Value = mecValue;
					}

					// The aura damage is reapplied after the body damage value changes, and also
					// when the unit has no body damage stat.
					if (_hasCalculator)
					{
						_unitModifierCmp.OnBodyAuraDamageModify(_entity);
					}
					
					break;
				}
				case StatType.SummonDamage:
				{
					var pro = _entity.FindComponent<SummonDamage2>();
					if (pro != null)
					{
						float mecValue;
						_unitModifierCmp.UpdateFloatProperty(pro.Base, PropertyType, out mecValue);
						pro.Value = mecValue;
					}

					// Ensures a summon component exists on the scene side, then asks it to push
					// the new damage to summoned units.
					_entity.GetOrAddSceneComponent<SummonCmp>().SummonUnitDamageModify();
					break;
				}

				case StatType.MaxTakeDamage:
					{
						var pro = _entity.GetOrAddComponent<MaxTakeDamage2>();

						int mecValue;
						_unitModifierCmp.UpdateIntProperty(pro.Base, PropertyType, out mecValue);
						pro.Value = mecValue;

						break;
					}
				case StatType.MinTakeDamage:
				{
					var pro = _entity.GetOrAddComponent<MinTakeDamage2>();

					int mecValue;
					_unitModifierCmp.UpdateIntProperty(pro.Base, PropertyType, out mecValue);
					pro.Value = mecValue;
					break;
				}
				default:
					break;
			}
		}

		/// <summary>
		/// The unit's status set is updated first, so listeners querying HasState see the new
		/// state. Event subscribers and each cached IHeroVisual then receive the old state as their
		/// argument.
		/// </summary>
		public void UpdateState(UnitState2 oldState, UnitState2 newState)
		{
			_entity.ReplaceStatus(oldState, newState);

			if (StateChanged != null)
				StateChanged(oldState);

			for (int i = 0; i < _styleFeedbacks.Length; i++)
			{
				_styleFeedbacks[i].OnStateUpdate(oldState);
			}
		}

		public bool HasState(UnitState2 state)
		{
			return _entity.HasStatus(state);
		}

		public void SetState(UnitState2 state)
		{
			_entity.AddStatus(state);
		}

		public void ResetState(UnitState2 state)
		{
			_entity.RemoveStatus(state);
		}

		/// <summary>
		/// Without a ModelCmp, visibility is set by toggling each direct child object. This leaves
		/// the root object and any components on it untouched.
		/// </summary>
		public void SetVisible(bool visible)
		{
			if(_modelCmp)
                _modelCmp.EnableModel(visible);
			else
            foreach (Transform t in transform)
                t.gameObject.SetActive(visible);
		}

		/// <summary>
		/// A duplicate key overwrites the earlier value instead of throwing.
		/// </summary>
		public void SetContext(string key, object value)
		{
			if(_customContexts == null)
				_customContexts = new Dictionary<string, object>();
			_customContexts[key] = value;
		}

		/// <summary>
		/// Returns null both for a missing key and when no context has been set. A stored null
		/// value therefore cannot be told apart from an absent key.
		/// </summary>
		public object GetContext(string key)
		{
			if (_customContexts == null)
				return null;
			object result;
			_customContexts.TryGetValue(key, out result);
			return result;
		}

		public void RemoveContext(string key)
		{
			if (_customContexts == null)
				return;
			_customContexts.Remove(key);
		}

		public void OnDestroyed(Unit2 target, bool isDestroyed)
		{

		}

		/// <summary>
		/// Clears every status on death, whoever the killer is.
		/// </summary>
		public void OnDead(Unit2 target, Unit2 killer)
		{
			_entity.ClearStatuses();
		}

		/// <summary>
		/// Wraps the current Owner in a pooled event-args object and raises one marker event
		/// through the modifier component's ForEach. The object is then released back to the pool,
		/// so handlers must not keep the context beyond the call.
		/// </summary>
		private void OnAddAbility()
		{
			if (_unitModifierCmp != null)
            {
                var context = Utils.ObjectPool<UnitEventArgs>.Fetch().Initialize(this.Owner);

                this._unitModifierCmp.ForEach(c => c.RaiseEvent(ModifierTokens.MarkerYankee, context));

                Utils.ObjectPool<UnitEventArgs>.Release(context);
            }
		}

		/// <summary>
		/// Mirrors OnAddAbility with the other marker. It runs from the Owner setter before
		/// SetOwner, so the context carries the outgoing owner.
		/// </summary>
		private void OnRemoveAbility()
		{
			
			if (_unitModifierCmp != null)
            {
                var context = Utils.ObjectPool<UnitEventArgs>.Fetch().Initialize(this.Owner);

                this._unitModifierCmp.ForEach(c => c.RaiseEvent(ModifierTokens.MarkerZulu, context));

                Utils.ObjectPool<UnitEventArgs>.Release(context);
            }
		}
	}
}

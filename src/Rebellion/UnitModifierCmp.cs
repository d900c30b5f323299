/*
 * Tracks the stat, state and attribute modifiers on one unit and turns them into values for the
 * unit's controller. Regular modifiers go straight into an active list. PopEventModifier entries
 * wait in a queue ordered by slot, and EnableOrdinalModifier moves only the head of that queue
 * into the active list. Each add or removal works out which stats, immunity states and attributes
 * the affected modifiers touch and refreshes only those. The refresh code rereads the active list
 * every time, so a modifier must leave that list before it is released. Stat queries fold all
 * active modifiers into one value, and unit death, destruction and bullet callbacks forward token
 * events to every active modifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Utils;


namespace Rebellion
{

    /// <summary>
    /// The inherited controller supplies the Unit whose statuses gate AddModifier, and it receives
    /// the UpdateState and UpdateProperty calls that push refreshed results back to the unit.
    /// </summary>
    public sealed class UnitModifierCmp : UnitComponent, IDestroyListener, IBulletEvents, IModifierEventSource
    {
        /// <summary>
        /// Raised by RefreshAttributes after every recomputation of combinedAttributes, even when
        /// the combined value did not change.
        /// </summary>
        public event Action AttributesChanged;
        /// <summary>
        /// Raised at the end of AddModifier for both branches, so an ordinal modifier is announced
        /// while it still waits in the queue and is not yet active.
        /// </summary>
        public event Action<Abilities.Ability2> ModifierAdded;




        /// <summary>
        /// Cached union of CurrentAttributes over the active list. It is only as current as the
        /// last RefreshAttributes call, and HasHazardBuff reads it directly.
        /// </summary>
        Abilities.AbilityAttribute combinedAttributes;

        public Abilities.AbilityAttribute CombinedAttributes
        {
            get { return combinedAttributes; }
        }

        /// <summary>
        /// When true, AddModifier ignores every modifier. Removal, Clear and the event callbacks
        /// are unaffected.
        /// </summary>
        bool locked;


        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        /// <summary>
        /// Checked only by OnDead. OnDestroyed clears the modifiers whatever this is set to.
        /// </summary>
        public bool ClearModifierOnDeath = true;

        /// <summary>
        /// Queue of PopEventModifier entries waiting to run. Index 0 is the head that
        /// EnableOrdinalModifier activates and PopOrdinalModifier removes.
        /// </summary>
        List<Abilities.PopEventModifier> ordinalModifiers = new List<Abilities.PopEventModifier>();
        /// <summary>
        /// Active modifiers. Every refresh and stat query walks this list, and list order decides
        /// which entry wins in RefreshImmunities and GetActiveModifierAttribute.
        /// </summary>
        List<Abilities.Ability2> modifiers = new List<Abilities.Ability2>();


        /// <summary>
        /// Returns the live queue, not a copy. Editing it directly skips the subscription and
        /// activation done by AddModifier and EnableOrdinalModifier.
        /// </summary>
        public List<Abilities.PopEventModifier> GetOrdinalModifiers()
        {
            return ordinalModifiers;
        }

        /// <summary>
        /// Returns the live active list. Adding or removing through it skips the property, immunity
        /// and attribute refreshes.
        /// </summary>
        public List<Abilities.Ability2> GetModifiers()
        {
            return modifiers;
        }

        protected override void Awake()
        {
            base.Awake();
        }


        /// <summary>
        /// Filters the modifier through the lock, null and immunity checks. It then replaces any
        /// equal active modifier and either queues an ordinal modifier or activates a regular one
        /// at once.
        /// </summary>
        public void AddModifier(Abilities.Ability2 modifier)
        {
            if (locked)
                return;


            if (modifier == null)
            {

                Debug.LogError("modifier == null");

                return;
            }

            // The modifier is dropped when the unit reports IsActive and the modifier's
            // AttachToDeathUnit flag is false.
            if (controller.Unit.IsActive && !modifier.AttachToDeathUnit)
                return;

            // Each immunity check tests one attribute flag against the matching unit status. A
            // modifier that carries both Fire and Ice is rejected if the unit has either immunity.
            if ((modifier.CurrentAttributes & Abilities.AbilityAttribute.Fire) != 0 && controller.Unit.HasStatus(UnitState2.FireImmune))
                return;
            
            if ((modifier.CurrentAttributes & Abilities.AbilityAttribute.Ice) != 0 && controller.Unit.HasStatus(UnitState2.IceImmune))
                return;
            
            if ((modifier.CurrentAttributes & Abilities.AbilityAttribute.Poison) != 0 && controller.Unit.HasStatus(UnitState2.PoisonImmune))
                return;
            
            if (modifier.Caster.Kind == UnitKind2.Trap && controller.Unit.HasStatus(UnitState2.TrapImmune))
                return;



            // Any active modifier equal to the new one is taken out and told to Remove(false), so
            // the two are not both in the list. No refresh is run for the removed entry here. In
            // the regular branch, UpdateModifier then refreshes only the keys the new modifier
            // touches.
            modifiers.RemoveAll(existing =>
            {
                if (existing.Equals(modifier))
                {
                    existing.Remove(false);

                    return true;
                }

                return false;
            });
            

            if (modifier is Abilities.PopEventModifier ordinalModifier)
            {
                // The host's SlotIndex decides the queue position. For example, with two queued
                // entries, slot 1 goes between them, and slot 5 is appended at the end.
                int slotIndex = modifier.GetModifierHost().SlotIndex;

                if (slotIndex < ordinalModifiers.Count)
                    ordinalModifiers.Insert(
                        slotIndex,
                        ordinalModifier);
                else
                    ordinalModifiers.Add(
                        ordinalModifier);

                // Popping is event driven: when the queued modifier raises PopTriggered, the head
                // of the queue is popped. Nothing in AddModifier activates the ordinal modifier.
                // That happens only when EnableOrdinalModifier runs while it is at the head.
                ordinalModifier.PopTriggered += PopOrdinalModifier;


            }
            else
            {
                // 加入 List 
                modifiers.Add(
                    modifier);


                // 根據 性質更新
                UpdateModifier(modifier);


                // 讓 Modifier 更新自己
                modifier.Activate();
            }
            

            // 通知 : 我們多了一個Modifier
            ModifierAdded?.Invoke(modifier);

        }


        /// <summary>
        /// 這是一個事件 歸結法想要讓他在動畫播放完後執行。
        /// 歸結法是自成一系統的
        /// </summary>
        public void PopOrdinalModifier()
        {


            // An empty queue makes a pop, including a late one from PopAfterFrame, a no-op.
            if (ordinalModifiers.Count == 0)
                return;


            Abilities.PopEventModifier modifier = ordinalModifiers[0];

            // Removing the head before it is released keeps the queue from handing the same entry
            // to EnableOrdinalModifier again.
            ordinalModifiers.RemoveAt(0);

            // Only Disposable entries leave the active list when popped. Retaining entries stay
            // active after they leave the queue.
            if (modifier.Ordinal == Abilities.PopEventModifier.OrdinalType.Disposable)
            {
                modifiers.Remove(
                    modifier);

                ReleaseModifier(modifier);
            }


            // The queue advances: the new head, if any, becomes active straight away.
            EnableOrdinalModifier();
        }


        /// <summary>
        /// Moves the head of the queue into the active list, refreshes what it touches and
        /// activates it. The head stays in the queue until PopOrdinalModifier removes it.
        /// </summary>
        public void EnableOrdinalModifier()
        {
            if (ordinalModifiers.Count == 0)
                return;

            Abilities.PopEventModifier Modifier = ordinalModifiers[0];

            modifiers.Add(Modifier);


            UpdateModifier(Modifier);


            Modifier.Activate();



            // A Retaining head pops itself after the frame ends, so a run of Retaining entries is
            // activated one per frame, and each one stays in the active list. Coroutines cannot
            // start on an inactive GameObject, so in that case the head stays until a PopTriggered
            // event pops it.
            if (Modifier.Ordinal == Abilities.PopEventModifier.OrdinalType.Retaining)
            {
                if (gameObject.activeInHierarchy)
                    StartCoroutine(PopAfterFrame());
            }
        }

        /// <summary>
        /// Waits for the end of the current frame so that the activation done this frame is
        /// complete before the queue moves on.
        /// </summary>
        IEnumerator PopAfterFrame()
            {
                yield return new WaitForEndOfFrame();


                PopOrdinalModifier();
        }


        /// <summary>
        /// The loop rereads modifiers.Count on each pass, so entries the action appends are also
        /// visited. A removal during the loop shifts later entries down, and the one after it is
        /// skipped.
        /// </summary>
        public void ForEach(Action<Abilities.Ability2> action)
        {
            for (int i = 0; i < modifiers.Count; i++)
                action(modifiers[i]);
        }



        // ============================================================
        // ==   Modifier 移除方式     ==================================
        // ============================================================
        public Abilities.Ability2 GetModifierByNameAndCasterAndAbility(string name, Unit2 caster, Abilities.Ability3 ability)
        {
            // Returns the first active modifier whose caster, key (ignoring case) and host all
            // match, or null. A null ability matches only modifiers with no host.
            return modifiers.Find(modifier =>
            {
                return modifier.GetCaster() == caster &&
                    string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase) &&
                    (ability == null && modifier.GetModifierHost() == null ||
                    ability != null && ability.Equals(modifier.GetModifierHost()));
            });
        }

        /// <summary>
        /// Returns the first active modifier with this caster and key, ignoring case and host, or
        /// null. Queued ordinal entries that are not active are not searched.
        /// </summary>
        public Abilities.Ability2 GetModifierByNameAndCaster(string name, Unit2 caster)
        {
            return modifiers.Find(modifier =>
            {
                return modifier.GetCaster() == caster &&
                    string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Returns the first active modifier whose key matches, ignoring case, whatever its caster
        /// or host, or null.
        /// </summary>
        public Abilities.Ability2 GetModifierByName(string name)
        {
            return modifiers.Find(modifier =>
            {
                return string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase);
            });
        }


        /// <summary>
        /// Takes the modifier out of both lists before ReleaseModifier runs, so the refreshes no
        /// longer count it. ReleaseModifier is called even if the modifier was in neither list.
        /// </summary>
        public void RemoveModifier(Abilities.Ability2 modifier)
        {

            if (modifier is Abilities.PopEventModifier Modifier2)
            {
                ordinalModifiers.Remove(Modifier2);
            }
            


            modifiers.Remove(modifier);


            ReleaseModifier(modifier);
        }





        /// <summary>
        /// Ends one modifier and refreshes only the kinds of values it touched. The caller must
        /// already have removed it from the active list.
        /// </summary>
        void ReleaseModifier(Abilities.Ability2 modifier)
        {
            // The touched stats, states and attributes are captured before Remove(false), so the
            // refresh covers what the modifier held while it was active.
            BitSet properties = CollectProperties(modifier);
            UnitState2 immunities = CollectImmunities(modifier);
            bool hasAttributes = modifier.CurrentAttributes != Abilities.AbilityAttribute.None;

            modifier.Remove(false);


            if (properties != BitSet.Zero)
            {
                RefreshProperties(properties);

            }


            if (immunities != UnitState2.None)
            {
                RefreshImmunities(immunities);

            }


            if(hasAttributes)
            {
                RefreshAttributes();

            }
        }





        /// <summary>
        /// Removes every active modifier with this caster and key, and merges their touched stats,
        /// states and attributes so each refresh runs once for the whole batch.
        /// </summary>
        public void RemoveModifierByNameAndCaster(string name, Unit2 caster)
        {

            BitSet properties = BitSet.Zero;
            UnitState2 immunities = UnitState2.None;
            Abilities.AbilityAttribute attributes = Abilities.AbilityAttribute.None;


            modifiers.RemoveAll(modifier =>
            {
                if (modifier.GetCaster() == caster &&
                    string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                {
                    properties = properties | CollectProperties(modifier);
                    immunities |= CollectImmunities(modifier);
                    attributes |= modifier.CurrentAttributes;
                    modifier.Remove(false);

                    return true;
                }

                return false;
            });

            // Ordinal Modifier
            ordinalModifiers.RemoveAll(modifier =>
            {
                if (modifier.GetCaster() == caster &&
                string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                {
                    

                    return true;

                }

                return false;
            });



            if (properties != BitSet.Zero)
                RefreshProperties(properties);

            if (immunities != UnitState2.None)
                RefreshImmunities(immunities);

            if (attributes != Abilities.AbilityAttribute.None)
                RefreshAttributes();
        }


        /// <summary>
        /// Like RemoveModifierByNameAndCaster, except entries match on key and host instead of
        /// caster. A null ability removes only host-less modifiers with that key.
        /// </summary>
        public void RemoveModifierByNameAndAbility(string name, Abilities.Ability3 ability)
        {
            BitSet properties = BitSet.Zero;
            UnitState2 immunities = UnitState2.None;
            Abilities.AbilityAttribute attributes = Abilities.AbilityAttribute.None;

            modifiers.RemoveAll(modifier =>
            {
                if ((ability == null && modifier.GetModifierHost() == null ||
                    ability != null && ability.Equals(modifier.GetModifierHost())))
                {
                    if (string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                    {
                        properties = properties | CollectProperties(modifier);
                        immunities |= CollectImmunities(modifier);
                        attributes |= modifier.CurrentAttributes;
                        modifier.Remove(false);

                        return true;
                    }
                }

                return false;
            });

            // Ordinal Modifier
            ordinalModifiers.RemoveAll(modifier =>
            {
                if ((ability == null && modifier.GetModifierHost() == null ||
                    ability != null && ability.Equals(modifier.GetModifierHost())))
                {
                    if (string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            });




            if (properties != BitSet.Zero)
                RefreshProperties(properties);

            if (immunities != UnitState2.None)
                RefreshImmunities(immunities);

            if (attributes != Abilities.AbilityAttribute.None)
                RefreshAttributes();
        }

        /// <summary>
        /// Refreshes only the stats, immunity states and attributes this one modifier touches,
        /// reading the whole active list. If the modifier touches none of them, nothing is
        /// refreshed.
        /// </summary>
        public void UpdateModifier(Abilities.Ability2 modifier)
        {
            BitSet properties = CollectProperties(modifier);
            if (properties != BitSet.Zero)
                RefreshProperties(properties);

            UnitState2 immunities = CollectImmunities(modifier);
            if (immunities != UnitState2.None)
                RefreshImmunities(immunities);

            if (modifier.CurrentAttributes != Abilities.AbilityAttribute.None)
                RefreshAttributes();
        }




        /// <summary>
        /// Removes active modifiers that match key, host and caster. Unlike the other batch
        /// removals, it also calls Remove(false) on matching queue entries that were not already
        /// released from the active list. Each matching modifier is therefore removed once, not
        /// twice.
        /// </summary>
        public void RemoveModifierByNameAndAbilityAndCaster(string name, Abilities.Ability3 ability, Unit2 caster)
        {
            List<Abilities.Ability2> released = new List<Abilities.Ability2>();
            BitSet properties = BitSet.Zero;
            UnitState2 immunities = UnitState2.None;
            Abilities.AbilityAttribute attributes = Abilities.AbilityAttribute.None;

            modifiers.RemoveAll(modifier =>
            {
                if ((ability == null && modifier.GetModifierHost() == null ||
                    ability != null && ability.Equals(modifier.GetModifierHost())))
                {
                    if (modifier.GetCaster() == caster &&
                        string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                    {
                        properties = properties | CollectProperties(modifier);
                        immunities |= CollectImmunities(modifier);
                        attributes |= modifier.CurrentAttributes;
                        modifier.Remove(false);
                        released.Add(modifier);

                        return true;
                    }
                }

                return false;
            });

            // Ordinal Modifier
            ordinalModifiers.RemoveAll(modifier =>
            {
                if ((ability == null && modifier.GetModifierHost() == null ||
                    ability != null && ability.Equals(modifier.GetModifierHost())))
                {
                    if (modifier.GetCaster() == caster &&
                        string.Equals(modifier.AbilityKey, name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!released.Contains(modifier))
                            modifier.Remove(false);

                        return true;
                    }
                }

                return false;
            });




            if (properties != BitSet.Zero)
                RefreshProperties(properties);

            if (immunities != UnitState2.None)
                RefreshImmunities(immunities);

            if (attributes != Abilities.AbilityAttribute.None)
                RefreshAttributes();
        }





        /// <summary>
        /// Merges the keys of the modifier's state dictionary into one UnitState2 mask, whether
        /// each entry is enabled or not. A null dictionary gives None.
        /// </summary>
        UnitState2 CollectImmunities(Abilities.Ability2 modifier)
        {
            UnitState2 immunities = UnitState2.None;

            Dictionary<UnitState2, Abilities.ImmunityEntry> states = modifier.GetStates();
            if (states != null)
            {
                foreach (KeyValuePair<UnitState2, Abilities.ImmunityEntry> entry in states)
                {
                    immunities |= entry.Key;
                }
            }

            return immunities;
        }

        /// <summary>
        /// Sets one BitSet bit for each stat key the modifier defines. A null dictionary gives
        /// Zero, so callers can skip the refresh.
        /// </summary>
        BitSet CollectProperties(Abilities.Ability2 modifier)
        {
            BitSet properties = BitSet.Zero;

            Dictionary<StatType, Abilities.ParsedValue<StatType>> values = modifier.GetProperties();
            if (values != null)
            {
                foreach (KeyValuePair<StatType, Abilities.ParsedValue<StatType>> entry in values)
                {
                    properties = properties | BitSet.FromValue(entry.Key);
                }
            }

            return properties;
        }

        /// <summary>
        /// Rebuilds the value of only the states in the mask from every active modifier, in list
        /// order, then passes the mask and result to the controller. States outside the mask are
        /// left for the controller to keep.
        /// </summary>
        void RefreshImmunities(UnitState2 immunity)
        {
            UnitState2 result = UnitState2.None;



            Action<Abilities.Ability2> accumulate = modifier =>
            {
                var states = modifier.GetStates();
                if (states == null)
                    return;
                
                foreach (KeyValuePair<UnitState2, Abilities.ImmunityEntry> item in states)
                {
                    // A key counts if it overlaps the mask. An enabled entry sets the key and a
                    // disabled one clears it, so the last modifier in the list wins. For example,
                    // A enabling FireImmune and then B disabling it leaves FireImmune off.
                    if ((immunity & item.Key) != UnitState2.None)
                    {
                        if (item.Value.Enabled)
                        {
                            result |= item.Key;
                        }
                        else
                        {
                            result &= ~item.Key;
                        }
                    }
                }
            };


            foreach (Abilities.Ability2 modifier in modifiers)
                accumulate(modifier);


            // If no active modifier still defines a state in the mask, the result leaves that
            // state cleared.
            controller.UpdateState(immunity, result);
        }

        void RefreshProperties(BitSet properties)
        {
            // Each set bit index is cast back to StatType, and the controller is asked to
            // recompute that stat, which leads back to UpdateIntProperty or UpdateFloatProperty.
            foreach (int bit in properties.GetSetBits())
            {
                controller.UpdateProperty(
                    (StatType)bit
                    );
            }
        }


        /// <summary>
        /// Rebuilds the union from scratch instead of subtracting, because two modifiers may share
        /// a flag. Removing one of them must not clear a flag the other still holds.
        /// </summary>
        void RefreshAttributes()
        {
            combinedAttributes = Abilities.AbilityAttribute.None;

            foreach (Abilities.Ability2 modifier in modifiers)
            {
                combinedAttributes |= modifier.CurrentAttributes;
            }

            //通知 燃燒。冰凍結狀態改變
            AttributesChanged?.Invoke();
        }

        /// <summary>
        /// Scans from the end, so the most recently added active modifier with any attribute wins.
        /// An empty list, or one where no modifier has an attribute, returns None.
        /// </summary>
        public Abilities.AbilityAttribute GetActiveModifierAttribute()
        {
            for (int index = modifiers.Count - 1; index >= 0; index--)
                if (modifiers[index].CurrentAttributes != Abilities.AbilityAttribute.None)
                    return modifiers[index].CurrentAttributes;

            return Abilities.AbilityAttribute.None;
        }



        // ============================================================
        // ==   屬性修改      =========================================
        // ============================================================
        public void UpdateIntProperty(int baseValue, StatType statType, out int result)
        {

            int bonus = 0;
            int constant = 0;
            float percent = 1;
            float bonusPercent = 1;

            bool hasConstant = false;

            foreach (Abilities.Ability2 modifier in modifiers)
            {

                if (modifier.HasProperty(statType))
                {

                    Abilities.ParsedValue<StatType> property = modifier.GetProperty(statType);

                    switch (property.Source)
                    {
                        case Abilities.AbilityOperation.Bonus:

                            bonus += property.ParseInt();
                            break;

                        case Abilities.AbilityOperation.Constant:
                            hasConstant = true;
                            // If several modifiers set a Constant, the last one in list order
                            // wins, and the base value and every other entry are ignored.
                            constant = property.ParseInt();
                            break;

                        case Abilities.AbilityOperation.Percent:
                            // Percent is a multiplier, so 50 halves the result. BonusPercent adds,
                            // so entries of 50 and 10 give a factor of 1.6.
                            percent *= (property.ParseInt() / 100f);
                            break;

                        case Abilities.AbilityOperation.BonusPercent:
                            bonusPercent += (property.ParseInt() / 100f);
                            break;
                    }
                }
            }


            if (hasConstant)
            {
                result = constant;
                return;
            }

        

            // For example, base 100, a Bonus of 20, BonusPercent entries of 50 and 10, and a
            // Percent of 50 give (int)(120 * 1.6 * 0.5) = 96. The cast drops any fraction toward
            // zero.
            result = (int)((baseValue + bonus) * bonusPercent * percent);
        }


        /// <summary>
        /// Same folding rules as UpdateIntProperty, but Bonus and Constant are read as floats and
        /// the result is not truncated. Both percent kinds are still read through ParseInt.
        /// </summary>
        public void UpdateFloatProperty(float baseValue, StatType statType, out float result)
        {

            float bonus = 0;
            float constant = 0;
            float percent = 1;
            float bonusPercent = 1;

            bool hasConstant = false;

            foreach (Abilities.Ability2 modifier in modifiers)
            {

                if (modifier.HasProperty(statType))
                {

                    Abilities.ParsedValue<StatType> property = modifier.GetProperty(statType);

                    switch (property.Source)
                    {
                        case Abilities.AbilityOperation.Bonus:

                            bonus += property.ParseFloat();
                            break;

                        case Abilities.AbilityOperation.Constant:
                            hasConstant = true;
                            constant = property.ParseFloat();
                            break;

                        case Abilities.AbilityOperation.Percent:
                            percent *= (property.ParseInt() / 100f);
                            break;

                        case Abilities.AbilityOperation.BonusPercent:
                            bonusPercent += (property.ParseInt() / 100f);
                            break;
                    }
                }
            }

            // 常數計算
            if (hasConstant)
            {
                result = constant;
                return;
            }

  

            //修改
            result = (baseValue + bonus) * bonusPercent * percent;
        }

        /// <summary>
        /// Gives the same result as GetActiveModifierAttribute: the attributes of the newest active
        /// modifier that has any.
        /// </summary>
        public Abilities.AbilityAttribute ActiveModifierAttribute()
        {
            for (int index = modifiers.Count - 1; index >= 0; index--)
                if (modifiers[index].CurrentAttributes != Abilities.AbilityAttribute.None)
                    return modifiers[index].CurrentAttributes;

            return Abilities.AbilityAttribute.None;
        }


        /// <summary>
        /// Reads the cached union, so it reflects the active modifiers as of the last
        /// RefreshAttributes call.
        /// </summary>
        public bool HasHazardBuff()
        {
            return (combinedAttributes & (Abilities.AbilityAttribute.Fire|Abilities.AbilityAttribute.Ice|Abilities.AbilityAttribute.Poison)) != Abilities.AbilityAttribute.None;
        }

        public void OnDestroyed(Unit2 unit, bool immediate)
        {
            // The pooled args object goes back to the pool as soon as every modifier has handled
            // the event, so it is only valid during these RaiseEvent calls.
            Abilities.UnitEventArgs args = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(controller.Unit);

            ForEach(modifier => modifier.RaiseEvent(Abilities.ModifierTokens.TokenWhiskey, args));

            ObjectPool<Abilities.UnitEventArgs>.Release(args);

            // Destruction always clears the modifiers, whatever ClearModifierOnDeath is set to.
            Clear();
        }


        public void Clear()
        {
            // The lists are emptied first, then each modifier is released so the refreshes see no
            // active modifiers.
            List<Abilities.Ability2> released = new List<Abilities.Ability2>(modifiers);

            modifiers.Clear();
            // Queued entries that never became active are dropped here without Remove(false) being
            // called on them.
            ordinalModifiers.Clear();

            released.ForEach(x => { ReleaseModifier(x); });

        }

        public void OnDead(Unit2 unit, Unit2 killer)
        {
            Abilities.UnitEventArgs args = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(controller.Unit);

            // Modifiers receive the death token before any clearing, so they can still react while
            // they are active.
            ForEach(modifier => modifier.RaiseEvent(Abilities.ModifierTokens.TokenVictor, args));

            ObjectPool<Abilities.UnitEventArgs>.Release(args);


            // When ClearModifierOnDeath is false, every modifier stays active on the dead unit.
            if (ClearModifierOnDeath)
            {
                Clear();
            }

        }

        public void OnBulletFinish(Unit2 unit)
        {
            Abilities.UnitEventArgs args = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(controller.Unit);

            // Each bullet or aura callback raises its own token on every active modifier with
            // pooled args for this unit, and clears nothing.
            ForEach(modifier => modifier.RaiseEvent(Abilities.ModifierTokens.TokenPapa, args));

            ObjectPool<Abilities.UnitEventArgs>.Release(args);
        }

        public void OnBulletLifeTimeUp(Unit2 unit)
        {
            Abilities.UnitEventArgs args = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(controller.Unit);

            // Same pattern as OnBulletFinish, with its own token for the bullet's lifetime ending.
            ForEach(modifier => modifier.RaiseEvent(Abilities.ModifierTokens.TokenOscar, args));

            ObjectPool<Abilities.UnitEventArgs>.Release(args);
        }


        public void OnBodyAuraDamageModify(Unit2 unit)
        {
            Abilities.UnitEventArgs args = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(controller.Unit);

            // Same pattern again, raising the marker token when body aura damage is modified.
            ForEach(modifier => modifier.RaiseEvent(Abilities.ModifierTokens.MarkerXray, args));

            ObjectPool<Abilities.UnitEventArgs>.Release(args);
        }
    }


}

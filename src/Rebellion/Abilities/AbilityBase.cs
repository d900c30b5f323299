/*
 * Holds the state of one ability use: caster, hit target, aimed position and last unit, each set
 * through a setter and read back through an overridable getter. The AbilityAction2 entries in
 * AbilityEntries run in list order in ApplyEffects, each against the current TargetUnit.
 * ClearEffects calls Initialize on every entry. ResetState clears caster, target and the modifier
 * blackboard between uses.
 */
using Utils;
using Rebellion.MessageCenter;

using KVLib;
using Rebellion.Item;
using System;
using System.Collections.Generic;
using LitJson;
using Rebellion.Util;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class AbilityBase
    {
        protected Unit2 CasterUnit;
        /// <summary>
        /// 命中的单位
        /// </summary>
        protected Unit2 TargetUnit;
        protected Unit2 AuxUnit;
        protected Unit2 LastUnit;
        /// <summary>
        /// 技能指向的位置
        /// </summary>
        protected Vector3 TargetPosition;

        protected string AbilityName;

        public AbilityBlackboard Modifiers { get { return ModifierStore; } }
        protected AbilityBlackboard ModifierStore=new AbilityBlackboard();

        protected List<AbilityAction2> AbilityEntries = new List<AbilityAction2>();

        /// <summary>
        /// Both constructors keep only the name. The data argument is not read here, so
        /// AbilityEntries starts empty.
        /// </summary>
        public AbilityBase(string name, JsonData data)
        {
            AbilityName = name;
        }

        public AbilityBase(string name, KeyValue data)
        {
            AbilityName = name;
        }

        protected virtual void OnAbilityNameSet(string name) { }

        protected virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Linear search that returns the first entry whose ActionType equals name exactly
        /// (case-sensitive). Returns null when no entry matches.
        /// </summary>
        public AbilityAction2 FindEntry(string name)
        {
            foreach(var t in AbilityEntries)
            {
                if (t.ActionType == name)
                    return t;
            }
            return null;
        }

        public void SetTargetUnit(Unit2 target)
        {
            TargetUnit = target;
        }

        /// <summary>
        /// The base returns null. SwordsmanAbility and WarriorAbility call methods on this result
        /// directly, so an ability used with those callbacks needs an override that returns a
        /// reader.
        /// </summary>
        public virtual Ability3 GetParamReader()
        {
            return null;
        }       

        public void SetCasterUnit(Unit2 c)
        {
            CasterUnit = c;
        }

        public void SetTargetPosition(Vector3 c)
        {
            TargetPosition = c;
        }

        public void SetLastUnit(Unit2 unit)
        {
            LastUnit = unit;
        }

        public virtual Unit2 GetCasterUnit()
        {
            return CasterUnit;
        }

        public virtual Unit2 GetTargetUnit()
        {
            return TargetUnit;
        }

        /// <summary>
        /// Returns null whatever AuxUnit holds. A subclass has to override this to expose an
        /// auxiliary unit.
        /// </summary>
        public virtual Unit2 GetAuxUnit()
        {
            return null;
        }

        public virtual Vector3 GetTargetPosition()
        {
            return TargetPosition;
        }
        
        public Unit2 GetLastUnit()
        {
            return LastUnit;
        }

        /// <summary>
        /// TargetPosition, LastUnit and AuxUnit keep their values across a reset.
        /// </summary>
        protected virtual void ResetState()
        {
            CasterUnit = null;
            TargetUnit = null;
            ModifierStore.Clear();
        }

        /// <summary>
        /// 激活trigger
        /// </summary>
        protected void ApplyEffects()
        {
            foreach (var t in AbilityEntries)
            {
                // Catching per entry means an entry that throws is logged and the later entries
                // still execute.
                try{
                t.Execute(TargetUnit);
                } catch (Exception e)
                {
                   Debug.LogError(e.ToString()+","+e.StackTrace);
                }
            }
        }

        protected void ClearEffects()
        {
            foreach (var t in AbilityEntries)
            {
                t.Initialize();
            }
        }
    }

}

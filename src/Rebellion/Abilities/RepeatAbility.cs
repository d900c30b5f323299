/*
 * Executes a list of child actions a configured number of times, either all at once or spaced over
 * time. A negative Interval, the default, runs all repetitions synchronously inside Execute.
 * Otherwise a coroutine is started on the aux unit's controller, and the routine field keeps it so
 * Initialize can stop it. The timed path stops early when the caster becomes null or its IsActive
 * turns true. Only that timed path can run the OnComplete actions. Initialize also forwards to
 * both child lists.
 */
using System.Collections;
using System.Collections.Generic;

using KVLib;

using UnityEngine;

namespace Rebellion.Abilities
{
    public sealed class RepeatAbility : AbilityAction2
    {
        private List<AbilityAction2> actions;
        
        private List<AbilityAction2> onCompleteActions;
        
        /// <summary>
        /// Holds the last started coroutine so Initialize can stop it on the same controller it was
        /// started on.
        /// </summary>
        private Coroutine routine;
        
        private int times;

        /// <summary>
        /// The value -1 selects the synchronous path; any value of 0 or more selects the coroutine.
        /// </summary>
        private float interval = -1;
        
        public RepeatAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            ValueReader.ReadInt(data["Times"],ref times);
            ValueReader.ReadFloat(data["Interval"],ref interval);
            
            var actionKv = data["Actions"];
            if (actionKv != null)
            {
                actions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(actionKv,actions, context);
            }

            actionKv = data["OnComplete"];
            if (actionKv != null)
            {
                onCompleteActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(actionKv,onCompleteActions,context);
            }
        }

        public override void Execute(Unit2 target = null)
        {
            // Without Actions there is nothing to repeat, and OnComplete is not run either.
            if (actions == null)
            {
                return;
            }
            
            if (interval < 0)
            {
                // With Times 0 or less, the loop body never runs. This path never runs the
                // OnComplete actions.
                for (var i=0;i<times;i++)
                {
                    foreach (var action in actions)
                    {
                        action.Execute(target);
                    }
                }
            }
            else
            {
                routine = context.GetAuxUnit().GetController().StartCoroutine(RunActions(target));
            }
          

        }

        private IEnumerator RunActions(Unit2 target)
        {
            var caster = context.GetCasterUnit();

            // The caster is checked before each pass. With Times 3 and Interval 0.5, passes run at
            // 0, 0.5 and 1.0 seconds.
            for (var i = 0; i < times && caster != null && caster.IsActive == false; i++)
            {
                foreach (var action in actions)
                {
                    action.Execute(target);
                }
                
                // A wait follows every pass, including the last, so in that example OnComplete
                // fires near 1.5 seconds.
                yield return new WaitForSeconds(interval);
            }
            
            // OnComplete runs only if the caster is still present and IsActive is still false
            // after the loop, not when the repetition was cut short that way.
            if (caster != null && caster.IsActive == false)
            {
                if (onCompleteActions != null)
                {
                    foreach (var action in onCompleteActions)
                    {
                        action.Execute(target);
                    }
                }
            }
        }

        public override void Initialize()
        {
            if (routine != null)
            {
                // The coroutine was started on the aux unit's controller, so it is stopped there
                // too; if the aux unit is gone, no stop is attempted.
                var caster = context.GetAuxUnit();
                if (caster != null)
                {
                    caster.GetController().StopCoroutine(routine);
                }
            }

      
            
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    action.Initialize();
                }
            }
            
            if (onCompleteActions != null)
            {
                foreach (var action in onCompleteActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}

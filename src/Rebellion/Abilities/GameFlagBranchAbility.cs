/*
 * Chooses between two configured action lists based on whether the game is currently in a fight.
 * No targets are resolved: the unit passed to Execute goes straight to the chosen actions. The
 * choice is stored in lastResult, and Initialize uses it to initialize only the branch that was
 * last taken.
 */
using System.Collections.Generic;
using KVLib;
using Rebellion.Util;
using Utils;

namespace Rebellion.Abilities
{
    public class GameFlagBranchAbility : AbilityAction2
    {
        /// <summary>
        /// Starts false, so an Initialize before any Execute initializes the OnFalse branch.
        /// </summary>
        private bool lastResult;
        private List<AbilityAction2> onTrue, onFalse;

        public GameFlagBranchAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            var branch = config["OnTrue"];
            if (branch != null)
            {
                onTrue = new List<AbilityAction2>();
                TargetResolver.LoadComponents(branch, onTrue, context);
            }

            branch = config["OnFalse"];
            if (branch != null)
            {
                onFalse = new List<AbilityAction2>();
                TargetResolver.LoadComponents(branch, onFalse, context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // Read fresh on every call, so the branch can change between executions.
            lastResult = GameController.Instance.IsInFight;
            if (lastResult)
            {
                if (onTrue != null)
                {
                    foreach (AbilityAction2 action in onTrue)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (AbilityAction2 action in onFalse)
                    {
                        action.Execute(unit);
                    }
                }
            }
            
        }

        /// <summary>
        /// Only the branch picked by the most recent Execute is initialized. The other list is left
        /// untouched until a later Execute picks it and Initialize is called again.
        /// </summary>
        public override void Initialize()
        {
            if(lastResult)
            {
                if (onTrue != null)
                {
                    foreach (AbilityAction2 action in onTrue)
                    {
                        action.Initialize();
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (AbilityAction2 action in onFalse)
                    {
                        action.Initialize();
                    }
                }
            }
        }
    }
}

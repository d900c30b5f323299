/*
 * Picks one of several weighted outcomes on each Execute. It runs the OnSuccess list for the
 * chosen index plus the OnFailure lists of every other index. The constructor parses
 * comma-separated weights from Chance and loads action lists keyed by each weight's position.
 * Execute passes the weights to a helper that returns an index, and the two dictionaries route
 * that index to actions.
 */
using System.Collections.Generic;
using System.Globalization;
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class RandomChoiceAbility : AbilityAction2
    {
        /// <summary>
        /// One entry per comma-separated weight in Chance, in the same order. Its length also sets
        /// which indexed blocks the constructor reads.
        /// </summary>
        private float[] chances;

        private Dictionary<int, List<AbilityAction2>> successActions;

        private Dictionary<int, List<AbilityAction2>> failureActions;

        public RandomChoiceAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            string s = "";
            owner.TryGetString(config["Chance"], ref s);
            string[] weights = s.Split(new char[]
            {
                ','
            });
            chances = new float[weights.Length];
            for (int i = 0; i < weights.Length; i++)
            {
                // float.Parse uses the invariant culture and throws on any entry that is not a
                // number. This includes an empty Chance, which splits into one empty entry.
                chances[i] = float.Parse(weights[i], CultureInfo.InvariantCulture);
            }
            // Only OnSuccess0 through OnSuccessN-1 and the matching OnFailure keys are read, N
            // being the weight count; with Chance "1,3" an OnSuccess2 block is ignored. Each index
            // is visited once, so Add never meets a duplicate key.
            for (int j = 0; j < weights.Length; j++)
            {
                KeyValue successConfig = config["OnSuccess" + j.ToString()];
                if (successConfig != null)
                {
                    // Dictionaries are created on first use and stay null if no block of that kind
                    // exists, hence the null checks in Execute and Initialize.
                    if (successActions == null)
                    {
                        successActions = new Dictionary<int, List<AbilityAction2>>();
                    }
                    List<AbilityAction2> successList = new List<AbilityAction2>();
                    TargetResolver.LoadComponents(successConfig, successList, context);
                    successActions.Add(j, successList);
                }
                KeyValue failureConfig = config["OnFailure" + j.ToString()];
                if (failureConfig != null)
                {
                    if (failureActions == null)
                    {
                        failureActions = new Dictionary<int, List<AbilityAction2>>();
                    }
                    List<AbilityAction2> failureList = new List<AbilityAction2>();
                    TargetResolver.LoadComponents(failureConfig, failureList, context);
                    failureActions.Add(j, failureList);
                }
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            int chosenIndex = global::Utils.RandomHelper.WeightedIndex(chances);
            List<AbilityAction2> successList;
            // An index without an OnSuccess block runs no success actions, but the failure lists
            // below still run.
            if (successActions != null && successActions.TryGetValue(chosenIndex, out successList))
            {
                foreach (AbilityAction2 action in successList)
                {
                    action.Execute(caster);
                }
            }
            if (failureActions != null)
            {
                // Example with Chance "1,3", OnSuccess0 and OnFailure1. Choosing 0 runs OnSuccess0
                // and then OnFailure1. Choosing 1 runs neither, because there is no OnSuccess1 and
                // OnFailure1 matches the chosen index.
                foreach (KeyValuePair<int, List<AbilityAction2>> keyValuePair in failureActions)
                {
                    if (keyValuePair.Key != chosenIndex)
                    {
                        foreach (AbilityAction2 action2 in keyValuePair.Value)
                        {
                            action2.Execute(caster);
                        }
                    }
                }
            }
        }

        public override void Initialize()
        {
            if (successActions != null)
            {
                foreach (List<AbilityAction2> successList in successActions.Values)
                {
                    foreach (AbilityAction2 action in successList)
                    {
                        action.Initialize();
                    }
                }
            }
            if (failureActions != null)
            {
                foreach (List<AbilityAction2> failureList in failureActions.Values)
                {
                    foreach (AbilityAction2 action2 in failureList)
                    {
                        action2.Initialize();
                    }
                }
            }
        }
    }
}

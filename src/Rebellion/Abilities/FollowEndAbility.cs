/*
 * Reads a Duration value and an optional OnFollowEnd list of child actions from config. Execute
 * resolves targets into a pooled list and returns it to the pool before it finishes. Initialize
 * forwards to each OnFollowEnd child.
 */
using System.Collections.Generic;

using KVLib;

using Utils;

namespace Rebellion.Abilities
{
    public sealed class FollowEndAbility : AbilityAction2
    {
        /// <summary>
        /// Null when the config has no OnFollowEnd key.
        /// </summary>
        private List<AbilityAction2> onFollowEndActions;
            
        private float duration;
        
        public FollowEndAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            ValueReader.ReadFloat(data["Duration"],ref duration);
            var onFollowEndKv = data["OnFollowEnd"];
            if (onFollowEndKv != null)
            {
                onFollowEndActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFollowEndKv,onFollowEndActions,context);
            }
        }

        public override void Execute(Unit2 target = null)
        {
            // The list is rented from the shared pool, so it must be returned on every path, as
            // done below.
            var operatorUCA = ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(operatorUCA, targetData, owner, context, target);

            ListPool<AbilityTarget>.Return(operatorUCA);
        }

        public override void Initialize()
        {
            if (onFollowEndActions != null)
            {
                foreach (var action in onFollowEndActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}

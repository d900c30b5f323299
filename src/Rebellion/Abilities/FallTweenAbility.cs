/*
 * Moves each resolved target's UnitController transform along Z to FallTo over Duration with a
 * DOTween cubic ease-in, then runs the OnComplete actions when that tween finishes.
 */
using DG.Tweening;
using KVLib;
using Rebellion.Util;
using Utils;
using System.Collections.Generic;

namespace Rebellion.Abilities
{
    public sealed class FallTweenAbility : AbilityAction2
    {
        private float duration, fallTo;
        /// <summary>
        /// Stays null when the config has no OnComplete entry; both Execute and Initialize check
        /// for that.
        /// </summary>
        private List<AbilityAction2> onCompleteActions;

        public FallTweenAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Duration"], ref duration);
            owner.TryGetFloat(config["FallTo"], ref fallTo);

            var branch = config["OnComplete"];
            if (branch != null)
            {
                onCompleteActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(branch, onCompleteActions, context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            var targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            foreach (AbilityTarget target in targets)
            {
                // Each target gets its own tween and callback, so with three targets the
                // OnComplete actions run three times. They receive the unit passed to Execute, not
                // the target that fell.
                target.TargetUnit.GetSceneComponent<UnitController>().transform.DOMoveZ(fallTo, duration).SetEase(Ease.InCubic).onComplete += delegate
                {
                    if (onCompleteActions != null)
                    {
                        foreach (AbilityAction2 action in onCompleteActions)
                        {
                            action.Execute(unit);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Forwards initialization to the OnComplete actions, if any were loaded.
        /// </summary>
        public override void Initialize()
        {
            if (onCompleteActions != null)
            {
                foreach (AbilityAction2 action in onCompleteActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}

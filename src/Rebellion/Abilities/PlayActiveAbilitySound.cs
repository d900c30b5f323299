/*
 * Plays an ability sound for each resolved unit target, using the unit's Rank, its controller's
 * world position and a "Part" number read once at construction.
 */
using KVLib;
using System.Collections.Generic;
using Utils;
namespace Rebellion.Abilities
{
    public class PlayActiveAbilitySound : AbilityAction2
    {
        /// <summary>
        /// Readonly, yet it can be passed by ref to TryGetInt because that call is made inside the
        /// constructor.
        /// </summary>
        private readonly int part;

        public PlayActiveAbilitySound(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            owner.TryGetInt(keyValue["Part"], ref part);
        }

        public override void Execute(Unit2 insCmp = null)
        {
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, insCmp);
            foreach (var target in targets)
            {
                // Only unit targets play the sound; point targets are skipped.
                if (target.Kind == AbilityTarget.TargetKind.Unit)
                {
                    Unit2 unitInstanceCmp = target.TargetUnit;
                    // The position comes from the controller's transform at the moment of the
                    // call, so the sound plays where the unit is right now.
                    Singleton<SoundManager>.Instance.PlayAbility(unitInstanceCmp.Rank, unitInstanceCmp.GetController().transform.position, this.part);
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }
    }
}

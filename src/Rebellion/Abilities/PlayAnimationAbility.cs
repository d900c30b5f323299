/*
 * Sends an Idle event to the caster controller's StateMachineCmp, carrying a flag that says
 * whether to play an animation.
 */
using KVLib;

namespace Rebellion.Abilities
{
    public class PlayAnimationAbility : AbilityAction2
    {
        /// <summary>
        /// Stays true when the PlayAnimation key is absent, because the read below runs only when
        /// the key exists.
        /// </summary>
        private bool playAnimation = true;

        public PlayAnimationAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            if (data["PlayAnimation"] != null)
                ValueReader.ReadBool(data["PlayAnimation"], ref playAnimation);
        }

        public override void Execute(Unit2 target = null)
        {
            var caster = context.GetCasterUnit();
            var stateMachine = caster.GetController().GetComponent<StateMachineCmp>();
            if (stateMachine)
            {
                // The flag travels inside PlayAnimData, so the state machine decides what to do
                // with it.
                stateMachine.HandleEvent(StateEvent2.Idle, new PlayAnimData {PlayAnim = playAnimation});
            }
        }
    }
}

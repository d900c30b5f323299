/*
 * Applies a timed movement-speed modifier to the agent's unit on every run. LoadParameters chooses
 * whether the configured value is a constant, a bonus or a percent. Execute builds a new Ability2
 * carrying that property and settles its duration. It then adds the modifier to the unit's
 * UnitModifierCmp and updates MovementSpeed.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class ChangeSpeedAction : AiAction
    {
        public override void Execute(AiAgent data, float deltaTime)
        {
            var change_speed = new Rebellion.Abilities.Ability2(data.Target, data.Target, "change_speed");
            change_speed.SetProperty(StatType.MovementSpeed, modify_type, speed.ToString());
            // A negative duration on the new Ability2 falls back to 2 seconds. A nonzero
            // configured duration then overrides either value, so a duration of 3 gives 3 s, while
            // 0 keeps what was there.
            if(change_speed.DurationSeconds < 0)
            {
                change_speed.DurationSeconds = 2.0f;
            }
            if(duration != 0)
            {
                change_speed.DurationSeconds = duration;
            }
            var unit = data.Target.GetController();
            unit.GetComponent<UnitModifierCmp>().AddModifier(change_speed);
            unit.UpdateProperty(StatType.MovementSpeed);
        }

        private float speed;
        private float duration; //SpeedChange之行多长时间，改变速度
        private AbilityOperation modify_type = AbilityOperation.Bonus;
        public override void LoadParameters(JsonData jnode)
        {
            base.LoadParameters(jnode);
            JsonData data;

            // Keys are checked in the order constant, bonus, percent. The first key present sets
            // both the operation and the value read below; for example, {"speed_percent": 50}
            // gives Percent with speed 50.
            if (jnode.TryGetValue("speed_constant", out data))
            {
                this.modify_type = AbilityOperation.Constant;
            }
            else if(jnode.TryGetValue("speed_bonus", out data))
            {
                this.modify_type = AbilityOperation.Bonus;
            }
            else if(jnode.TryGetValue("speed_percent", out data))
            {
                this.modify_type = AbilityOperation.Percent;
            }
            else
            {
                // With no speed key the method returns before reading speed or duration, so both
                // keep their previous values.
                Debug.LogWarning("Warning! speed not assign!");
                return;
            }

            this.speed = data.ToFloat();
            if (jnode.TryGetValue("duration", out data))
            {
                this.duration = data.ToFloat();
            }
        }
    }
}

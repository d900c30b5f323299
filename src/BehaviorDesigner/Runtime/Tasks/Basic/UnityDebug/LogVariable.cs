/*
 * Writes the value held in a generic shared variable to the Unity console, and succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityDebug
{
    [TaskCategory("Basic/Debug")]
    [TaskDescription("Log a variable value.")]
    public class LogVariable : Action
    {
        [Tooltip("The variable to output")]
        public SharedGenericVariable Variable;

        public override TaskStatus OnUpdate()
        {
            // The value is unwrapped from the shared variable and then from its inner value, and
            // Debug.Log turns the result into text.
            UnityEngine.Debug.Log(Variable.Value.value.GetValue());
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            Variable = null;
        }
    }
}

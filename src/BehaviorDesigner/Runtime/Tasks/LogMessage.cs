/*
 * A debugging action that writes Message to the Unity console on each update, as an error when
 * IsError is true, and then succeeds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Log is a simple task which will output the specified text and return success. It can be used for debugging.")]
    [TaskIcon("{SkinColor}LogIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=16")]
    public class LogMessage : Action
    {
        [Tooltip("Text to output to the log")]
        public SharedString Message;
        [Tooltip("Is this text an error?")]
        public SharedBool IsError;

        public override TaskStatus OnUpdate()
        {
            // IsError only chooses the log level; the returned status is the same either way.
            if (IsError.Value)
            {
                Debug.LogError(Message);
            }
            else
            {
                Debug.Log(Message);
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Defaults to empty text, logged as a normal message rather than an error.
            Message = SharedString.FromString("");
            IsError = SharedBool.FromBool(false);
        }
    }
}

/*
 * Logs a formatted message through Unity's LogFormat or LogErrorFormat, filling placeholders from
 * up to four shared variables. OnUpdate builds the argument array with GetParameters, which calls
 * IsAreSet to decide how many arguments to pass. IsError then chooses between the error log and
 * the normal log.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityDebug
{   
    [TaskIcon("{SkinColor}LogIcon.png")]
    [TaskDescription("LogFormat is analgous to Debug.LogFormat().\nIt takes format string, substitutes arguments supplied a '{0-4}' and returns success.\nAny fields or arguments not supplied are ignored.It can be used for debugging.")]
    public class LogFormat2 : Action
    {
        [Tooltip("Text format with {0}, {1}, etc")]
        public SharedString Format;
        [Tooltip("Is this text an error?")]
        public SharedBool IsError;
        /// <summary>
        /// These are the positional values for {0} to {3}, and each one may be left null or marked
        /// as none.
        /// </summary>
        public SharedVariable FirstArgument;
        public SharedVariable SecondArgument;
        public SharedVariable ThirdArgument;
        public SharedVariable FourthArgument;

        public override TaskStatus OnUpdate()
        {
            System.Object[] parameters = GetParameters();
            // When IsError is true, LogErrorFormat logs at error level; otherwise LogFormat is
            // used. Both substitute the parameters into Format the way string.Format does.
            if (IsError.Value) {
                UnityEngine.Debug.LogErrorFormat(Format.Value, parameters);
            } else {
                UnityEngine.Debug.LogFormat(Format.Value, parameters);
            }
            return TaskStatus.Success;
        }

        /// <summary>
        /// The highest-numbered argument that is set fixes the array length, and each lower slot is
        /// filled from its own field whether or not that field is set. For example, with only
        /// SecondArgument set, the array has two entries: FirstArgument's value at index 0 and
        /// SecondArgument's at index 1.
        /// </summary>
        private System.Object[] GetParameters()
        {
            System.Object[] parameters;

            if (IsAreSet(FourthArgument))
            {
                parameters = new object[4];
                parameters[3] = FourthArgument.GetValue();
                parameters[2] = ThirdArgument.GetValue();
                parameters[1] = SecondArgument.GetValue();
                parameters[0] = FirstArgument.GetValue();
            }
            else if (IsAreSet(ThirdArgument))
            {
                parameters = new object[3];
                parameters[2] = ThirdArgument.GetValue();
                parameters[1] = SecondArgument.GetValue();
                parameters[0] = FirstArgument.GetValue();
            }
            else if (IsAreSet(SecondArgument))
            {
                parameters = new object[2];
                parameters[1] = SecondArgument.GetValue();
                parameters[0] = FirstArgument.GetValue();
            } 
            else if (IsAreSet(FirstArgument)) 
            {
                parameters = new object[1];
                parameters[0] = FirstArgument.GetValue();
            } 
            else 
            {
                // An empty array is returned when no argument is bound at all.
                return new object[0];
            }
            return parameters;
        }

        /// <summary>
        /// An argument counts as set only when the field is non-null and its IsNone flag is false.
        /// </summary>
        private bool IsAreSet(SharedVariable input)
        {
            if (input == null)
            {
                return false;
            }
            if (input.IsNone)
            {
                return false;
            }
            return true;
        }

        public override void OnReset()
        {
            Format = SharedString.FromString(string.Empty);
            IsError = SharedBool.FromBool(false);
            FirstArgument = null;
            SecondArgument = null;
            ThirdArgument = null;
            FourthArgument = null;
        }
    }
}

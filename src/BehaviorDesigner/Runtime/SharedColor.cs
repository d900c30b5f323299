/*
 * A UnityEngine.Color specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedColor : SharedVariable<UnityEngine.Color>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedColor FromColor(UnityEngine.Color value)
        {
            // Color is a struct, so the new instance holds a copy of the argument.
            return new SharedColor { mValue = value };
        }
    }
}

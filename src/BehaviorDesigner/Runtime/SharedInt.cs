/*
 * An int specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedInt : SharedVariable<int>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedInt FromInt(int value)
        {
            // Builds a new instance with mValue set directly to the argument.
            return new SharedInt { mValue = value };
        }
    }
}

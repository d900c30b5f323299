/*
 * A bool specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedBool : SharedVariable<bool>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedBool FromBool(bool value)
        {
            // Builds a new instance with mValue set directly to the argument.
            return new SharedBool { mValue = value };
        }
    }
}

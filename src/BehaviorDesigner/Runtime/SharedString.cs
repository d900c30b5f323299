/*
 * A string specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedString : SharedVariable<string>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedString FromString(string value)
        {
            // Stores null or empty strings as given, without any checks.
            return new SharedString { mValue = value };
        }
    }
}

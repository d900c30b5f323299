/*
 * A SharedVariable specialization for any UnityEngine.Object, with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedObject : SharedVariable<UnityEngine.Object>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedObject FromObject(UnityEngine.Object value)
        {
            // Sets mValue to the argument with no null or type check.
            return new SharedObject { mValue = value };
        }
    }
}

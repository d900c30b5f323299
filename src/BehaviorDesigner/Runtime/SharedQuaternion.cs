/*
 * A Quaternion specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedQuaternion : SharedVariable<UnityEngine.Quaternion>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedQuaternion FromQuaternion(UnityEngine.Quaternion value)
        {
            // Quaternion is a struct, so the instance holds a copy; the factory does not normalize
            // it.
            return new SharedQuaternion { mValue = value };
        }
    }
}

/*
 * A Transform specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedTransform : SharedVariable<UnityEngine.Transform>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedTransform FromTransform(UnityEngine.Transform value)
        {
            // Sets mValue to the argument with no null check.
            return new SharedTransform { mValue = value };
        }
    }
}

/*
 * A UnityEngine.Material specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedMaterial : SharedVariable<UnityEngine.Material>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedMaterial FromMaterial(UnityEngine.Material value)
        {
            // Sets mValue to the argument with no null check.
            return new SharedMaterial { mValue = value };
        }
    }
}

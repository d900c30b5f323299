/*
 * A GameObject specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedGameObject : SharedVariable<UnityEngine.GameObject>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedGameObject FromGameObject(UnityEngine.GameObject value)
        {
            // Sets mValue to the argument without checking it, so a null GameObject is accepted.
            return new SharedGameObject { mValue = value };
        }
    }
}

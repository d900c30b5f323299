/*
 * A float specialization of SharedVariable with a static factory.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedFloat : SharedVariable<float>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedFloat FromFloat(float value)
        {
            // Unlike its sibling factories, this one assigns through the Value property instead of
            // mValue.
            return new SharedFloat { Value = value };
        }
    }
}

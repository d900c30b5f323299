/*
 * A Vector4 specialization of SharedVariable with a static factory.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedVector4 : SharedVariable<Vector4>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedVector4 FromVector4(Vector4 value)
        {
            // Vector4 is a struct, so the new instance holds a copy of the argument.
            return new SharedVector4 { mValue = value };
        }
    }
}

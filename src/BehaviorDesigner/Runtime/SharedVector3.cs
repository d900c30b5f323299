/*
 * A Vector3 specialization of SharedVariable with a static factory.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedVector3 : SharedVariable<Vector3>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedVector3 FromVector3(Vector3 value)
        {
            // Vector3 is a struct, so the new instance holds a copy of the argument.
            return new SharedVector3 { mValue = value };
        }
    }
}

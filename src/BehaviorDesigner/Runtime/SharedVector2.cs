/*
 * A Vector2 specialization of SharedVariable with a static factory.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedVector2 : SharedVariable<Vector2>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedVector2 FromVector2(Vector2 value)
        {
            // Vector2 is a struct, so the new instance holds a copy of the argument.
            return new SharedVector2 { mValue = value };
        }
    }
}

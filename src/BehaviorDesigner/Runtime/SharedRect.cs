/*
 * A Rect specialization of SharedVariable with a static factory.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedRect : SharedVariable<Rect>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedRect FromRect(Rect value)
        {
            // Rect is a struct, so the new instance holds a copy of the argument.
            return new SharedRect { mValue = value };
        }
    }
}

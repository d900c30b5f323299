/*
 * A SharedVariable specialization holding a list of Transforms, built through a static factory.
 */
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedTransformList : SharedVariable<List<UnityEngine.Transform>>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedTransformList FromTransformList(List<UnityEngine.Transform> value)
        {
            // Wraps the given list; the factory itself neither copies nor checks the list or its
            // entries.
            return new SharedTransformList { mValue = value };
        }
    }
}

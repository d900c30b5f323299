/*
 * A SharedVariable specialization holding a list of UnityEngine.Objects, built through a static
 * factory.
 */
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedObjectList : SharedVariable<List<UnityEngine.Object>>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedObjectList FromObjectList(List<UnityEngine.Object> value)
        {
            // Wraps the given list; the factory itself neither copies nor checks it.
            return new SharedObjectList { mValue = value };
        }
    }
}

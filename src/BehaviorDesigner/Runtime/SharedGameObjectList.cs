/*
 * A SharedVariable specialization holding a list of GameObjects, built through a static factory.
 */
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class SharedGameObjectList : SharedVariable<List<UnityEngine.GameObject>>
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static SharedGameObjectList FromGameObjectList(List<UnityEngine.GameObject> value)
        {
            // Wraps the given list; the factory itself neither copies nor checks the list or its
            // elements.
            return new SharedGameObjectList { mValue = value };
        }
    }
}

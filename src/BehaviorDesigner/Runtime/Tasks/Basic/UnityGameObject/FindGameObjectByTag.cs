/*
 * Finds one active GameObject carrying the given tag and stores it in FoundObject, and succeeds
 * whether or not a match exists.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Finds a GameObject by tag. Returns Success.")]
    public class FindGameObjectByTag : Action
    {
        [Tooltip("The tag of the GameObject to find")]
        public SharedString SearchTag;
        [RequiredField]
        [Tooltip("The object found by name")]
        public SharedGameObject FoundObject;

        public override TaskStatus OnUpdate()
        {
            // FindWithTag returns null when no active object has the tag, so FoundObject can
            // become null while the task still reports Success.
            FoundObject.Value = GameObject.FindWithTag(SearchTag.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            SearchTag.Value = null;
            FoundObject.Value = null;
        }
    }
}

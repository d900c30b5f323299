/*
 * Collects every active GameObject that carries the given tag into a shared list, and succeeds.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskDescription("Finds a GameObject by tag. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class FindGameObjectsByTag : Action
    {
        [Tooltip("The tag of the GameObject to find")]
        public SharedString SearchTag;
        [RequiredField]
        [Tooltip("The objects found by name")]
        public SharedGameObjectList FoundObjects;

        public override TaskStatus OnUpdate()
        {
            GameObject[] objects = GameObject.FindGameObjectsWithTag(SearchTag.Value);
            // Matches are appended to whatever the list already holds, because the list is not
            // cleared first. For example, running the task twice for a tag with three matches
            // leaves six entries, each match listed twice.
            for (int i = 0; i < objects.Length; ++i) {
                FoundObjects.Value.Add(objects[i]);
            }
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            SearchTag.Value = null;
            FoundObjects.Value = null;
        }
    }
}

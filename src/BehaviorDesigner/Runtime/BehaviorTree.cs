/*
 * Adds no members of its own; it places the Behavior component under Unity's Add Component menu.
 */
namespace BehaviorDesigner.Runtime
{
    using UnityEngine;

    [AddComponentMenu("Behavior Designer/Behavior Tree")]
    public class BehaviorTree : Behavior
    {
    }
}

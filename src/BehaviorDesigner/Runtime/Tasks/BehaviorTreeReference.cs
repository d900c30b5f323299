/*
 * A concrete BehaviorReference task with no members of its own; its attributes supply only the
 * editor description and icon.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Behavior Tree Reference allows you to run another behavior tree within the current behavior tree.")]
    [TaskIcon("BehaviorTreeReferenceIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=53")]
    public class BehaviorTreeReference : BehaviorReference { }
}

/*
 * An action whose every update reports Running, so it never completes by itself; only an outside
 * interruption or a conditional abort ends it.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Returns a TaskStatus of running. Will only stop when interrupted or a conditional abort is triggered.")]
    [TaskIcon("{SkinColor}IdleIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=112")]
    public class AlwaysRunning : Action
    {
        // Always running.
        public override TaskStatus OnUpdate()
        {
            // Neither Success nor Failure is ever returned here.
            return TaskStatus.Running;
        }
    }
}

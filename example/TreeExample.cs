// The Behavior Designer tasks' example (`dotnet run --project example -- tree`): a guard's tree of src's own tasks,
// run by the engine stand-in's frames, its status printed each tick to the end.
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables;
using UnityEngine;

public static class TreeExample
{
    public static int Run()
    {
        var guard = new GameObject("Guard");
        SharedGameObject self = SharedGameObject.FromGameObject(guard);
        SharedInt alarm = SharedInt.FromInt(0), watches = SharedInt.FromInt(0);

        // Group 1: the patrol, a tree that runs until something stops it.
        BehaviorTree patrol = AddTree(guard, 1, false, new AlwaysRunning());
        patrol.OnBehaviorEnd += () => Console.WriteLine("  the patrol ended");

        // Group 0: the guard's day: sets the watch count, checks it, then starts the patrol and waits for it to end
        // (an action that takes several frames).
        var day = new SequenceTask();
        day.AddChild(new SetSharedIntValue { ValueToSet = SharedInt.FromInt(1), TargetVariable = watches }, 0);
        day.AddChild(new SharedIntEqualsCondition { FirstVariable = watches, SecondVariable = SharedInt.FromInt(1) }, 1);
        day.AddChild(new StartBehaviorTreeTask { TargetGameObject = self, BehaviorGroup = SharedInt.FromInt(1),
            WaitForCompletion = SharedBool.FromBool(true), SyncVariables = SharedBool.FromBool(false) }, 2);
        BehaviorTree guardTree = AddTree(guard, 0, true, day);

        // Group 2: the alarm, checked every tick: once it is raised, it stops the patrol.
        var alarmCheck = new SequenceTask();
        alarmCheck.AddChild(new SharedIntEqualsCondition { FirstVariable = alarm, SecondVariable = SharedInt.FromInt(1) }, 0);
        alarmCheck.AddChild(new StopBehaviorTreeTask { TargetGameObject = self, BehaviorGroup = SharedInt.FromInt(1),
            PauseOnly = SharedBool.FromBool(false) }, 1);
        BehaviorTree alarmTree = AddTree(guard, 2, true, alarmCheck);
        alarmTree.RestartWhenComplete = true;

        for (int tick = 1; tick <= 12; tick++)
        {
            if (tick == 6)
            {
                alarm.Value = 1;
                Console.WriteLine("  the alarm is raised");
            }
            Engine.Step();
            Console.WriteLine($"tick {tick,2}: guard {guardTree.ExecutionStatus}, alarm {alarmTree.ExecutionStatus}, watches {watches.Value}");
            if (guardTree.ExecutionStatus != TaskStatus.Running && guardTree.ExecutionStatus != TaskStatus.Inactive) break;
        }
        Console.WriteLine("the guard's tree ended: " + guardTree.ExecutionStatus);
        return guardTree.ExecutionStatus == TaskStatus.Success ? 0 : 1;
    }

    static BehaviorTree AddTree(GameObject owner, int group, bool startWhenEnabled, Task root)
    {
        var tree = owner.AddComponent<BehaviorTree>();
        tree.Group = group;
        tree.StartWhenEnabled = startWhenEnabled;
        tree.RootTask = root;
        return tree;
    }
}

/*
 * Writes the straight-line distance between FirstVector and SecondVector to DistanceResult and
 * returns Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Returns the distance between two Vector2s.")]
    public class Vector2Distance : Action
    {
        [Tooltip("The first Vector2")]
        public SharedVector2 FirstVector;
        [Tooltip("The second Vector2")]
        public SharedVector2 SecondVector;

        [RequiredField]
        [Tooltip("The distance")]
        public SharedFloat DistanceResult;

        public override TaskStatus OnUpdate()
        {
            // The result is the length of the two inputs' difference. It is never negative and
            // does not depend on their order: (0, 0) and (3, 4) give 5.
            DistanceResult.Value = Vector2.Distance(FirstVector.Value, SecondVector.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            FirstVector = SharedVector2.FromVector2(Vector2.zero);
            SecondVector = SharedVector2.FromVector2(Vector2.zero);
            DistanceResult = SharedFloat.FromFloat(0f);
        }
    }
}

/*
 * Closes the current map's doors through MapSystem.Instance2, logs, then completes at once; the
 * OnCompleted callback is empty, so the guide does not wait for the doors to finish closing.
 */
using Board;
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class CloseMapDoorStep : GuideOperator
    {
        public CloseMapDoorStep(KeyValue kv) : base(kv)
        {
        }

        public override void Execute()
        {
            MapSystem.Instance2.CloseCurrentMapDoors().OnCompleted(() =>
                    {
                    }
                );

        
            Debug.Log("finish close door!");

            Complete();
        }
    }
}

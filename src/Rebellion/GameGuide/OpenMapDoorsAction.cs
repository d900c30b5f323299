/*
 * Opens the current map's doors and holds the guide until that operation reports it has finished,
 * then completes the step from the callback.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class OpenMapDoorsAction : GuideOperator
    {
        public OpenMapDoorsAction(KeyValue keyValue) : base(keyValue)
        {
        }

        public override void Execute()
        {
            GameController.Instance.OpenCurrentMapDoors().OnFinished(() =>
            {
                OnOpenusMapDoor();
            });
        }

        void OnOpenusMapDoor()
        {
            Complete();
        }
    }
}

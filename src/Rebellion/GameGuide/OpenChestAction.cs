/*
 * Opens a named chest on the hero's behalf and completes right away.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class OpenChestAction : GuideOperator
    {
        string mChestName;

        public OpenChestAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["ChestName"];
            mChestName = kv.Value;
        }

        public override void Execute()
        {
            ChestController chestController = GameGuide.Instance.GetTarget(mChestName).GetComponent<ChestController>();
            // The pickup call is skipped when the chest is already unlocked or unlocking, so a
            // chest that is already opening isn't triggered again.
            if (!chestController.IsUnlock() && !chestController.IsUnlocking())
            {
                chestController.OnPickUp(GameController.Instance.HeroEntity.GetController());
            }
            Complete();
        }
    }
}

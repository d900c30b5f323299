/*
 * Reads an integer from the Reaward key and completes the step as soon as it runs.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class RewardWindowAction : GuideOperator
    {
        int mReStart;
        GameObject mHouse;
        public RewardWindowAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["Reaward"];
            mReStart = kv.GetInt();
        }

        public override void Execute()
        {
            Complete();
        }

        void OnWindowClosed(WindowId closeType)
        {
            WindowBase window = mHouse.GetComponent<WindowBase>();
            // Unsubscribing before Complete keeps a later close of the same window from calling
            // this handler again.
            window.WindowClosedEvent -= OnWindowClosed;

            Complete();
        }
    }
}

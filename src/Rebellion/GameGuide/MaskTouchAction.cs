/*
 * Holds the guide until the highlight mask's touch event, started with the configured Time,
 * reports that it has finished, and then completes the step.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class MaskTouchAction : GuideOperator
    {
        float mTime;

        public MaskTouchAction(KeyValue keyValue) : base(keyValue)
        {
            // Time is required; its KeyValue isn't null-checked.
            mTime = keyValue["Time"].GetFloat();
        }

        public override void Execute()
        {
            GameGuide.Instance.HighlightMask.MaskTouchEvent(mTime).OnFinished(() =>
            {
                OnPointerUpEvent();
            });
        }

        void OnPointerUpEvent()
        {
            Complete();
        }
    }
}

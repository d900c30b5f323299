/*
 * Points the camera at a guide target and then completes at once. A configured TargetName takes
 * precedence: that object, fetched through GameGuide.GetTarget, becomes the follow target.
 * Otherwise TargetType is checked, and "Hero" makes the camera follow the current hero's
 * controller.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class CameraFollowAction : GuideOperator
    {
        string mTargetName;
        string mTargetType;

        /// <summary>
        /// Both keys are optional; a missing key leaves its field null.
        /// </summary>
        public CameraFollowAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["TargetName"];
            if (kv != null)
                mTargetName = kv.Value;

            kv = keyValue["TargetType"];
            if (kv != null)
                mTargetType = kv.Value;

        }

        public override void Execute()
        {
            if (!string.IsNullOrEmpty(mTargetName))
            {
                Transform target = GameGuide.Instance.GetTarget(mTargetName).transform;
                CameraController cameraController = CameraController.Instance;
                // Stopping any look-at first lets the follow target take over the camera.
                cameraController.StopLookAt();
                cameraController.FollowTarget = target;
            }
            else
            {
                if (!string.IsNullOrEmpty(mTargetType))
                {

                    // Only "Hero" is handled; any other type leaves the camera as it was.
                    switch (mTargetType)
                    {
                        case "Hero":
                            Transform target = GameController.Instance.HeroEntity.GetController().transform;
                            CameraController cameraController = CameraController.Instance;
                            cameraController.StopLookAt();
                            cameraController.FollowTarget = target;
                            break;
                    }
                }
            }
            Complete();
        }
    }
}

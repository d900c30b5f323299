/*
 * Shows a guide arrow over a HUD button. Execute first calls Cleanup on the HighlightArrowAction
 * operators the guide returns, which removes earlier arrows, and then maps the TargetType name to
 * a button image. The arrow prefab is loaded from an asset bundle, placed over the image's center
 * in the highlight mask's canvas space, and given a square touch area of the configured diameter.
 * A touch, or an optional timer, destroys the arrow. The step completes as soon as the arrow is
 * shown, without waiting for the touch.
 */
using KVLib;
using UnityEngine;
using UnityEngine.UI;
using Rebellion;
using Rebellion.AssetBundles;

namespace Rebellion.GameGuide
{
    public class HighlightArrowAction : GuideOperator
    {
        string mTargetType;
        /// <summary>
        /// Side length of the square touch area; it also sets how far the arrow sits above the
        /// button center. It stays 0 when not configured.
        /// </summary>
        float mDiameter;
        GameObject mArrow;
        /// <summary>
        /// Zero or less, including the default -1, means there is no auto-hide timer.
        /// </summary>
        float mDuration = -1;

        public HighlightArrowAction(KeyValue keyValue) : base(keyValue)
        {
            // TargetType is required: its KeyValue is read without a null check.
            KeyValue kv = keyValue["TargetType"];
            mTargetType = kv.Value;
            
            kv = keyValue["Diameter"];
            if (kv != null)
                mDiameter = kv.GetFloat();

            kv = keyValue["Duration"];
            if (kv != null)
                mDuration = kv.GetFloat();
        }
        public override void Execute()
        {
            foreach (GuideOperator arrowLine in GameGuide.Instance.GetDequeueOperators<HighlightArrowAction>())
            {
                arrowLine.Cleanup();
            }

            ShowArrow(mTargetType);
        }

        void ShowArrow(Image image)
        {
            var screenController = GameGuide.Instance.HighlightMask;
            Vector3[] corners = new Vector3[4];
            // Unity returns the corners as bottom-left, top-left, top-right, bottom-right, so half
            // of each span from corner 0 gives the center. Corners spanning x 100..300 and y
            // 50..150 give (200,100).
            image.rectTransform.GetWorldCorners(corners);
            float x = corners[0].x + (corners[3].x - corners[0].x) / 2;
            float y = corners[0].y + (corners[1].y - corners[0].y) / 2;
            float z = corners[0].z + (corners[2].z - corners[0].z) / 2;

            Canvas canvas = image.GetComponentInParent<Canvas>();
            Vector2 screenPoint;
            // With a camera, the world center is projected to screen pixels; without one, the
            // world point is used directly as the screen point.
            if (canvas.worldCamera)
                screenPoint = canvas.worldCamera.WorldToScreenPoint(new Vector3(x, y, z));
            else
                screenPoint = new Vector3(x, y, z);

            // Converts the screen point into a local position on the highlight mask's canvas,
            // which is the space the arrow is placed in.
            Vector2 pos = screenController.ScreenPointToCanvasPos(screenController.Canvas, screenPoint);

            GameObject prefab = AssetBundleManager.LoadAsset<GameObject>("guide/GuideArrow");
            mArrow = Object.Instantiate<GameObject>(prefab);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position.
            mArrow.transform.SetParent(GameGuide.Instance.transform, false);

            (mArrow.transform as RectTransform).localPosition = pos + new Vector2(0, mDiameter / 2);

            UITouchDetector btn = mArrow.GetComponentInChildren<UITouchDetector>();
            (btn.transform as RectTransform).sizeDelta = new Vector2(mDiameter, mDiameter);
            btn.Touched += OnPointerDownEvent;
            // The timer runs on the touch detector inside the arrow, so destroying the arrow also
            // stops the timer.
            if (mDuration > 0)
                btn.StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(mDuration, OnDurationElapsed));

            Complete();
        }

        public override void Cleanup()
        {
            // Unity's overloaded bool check is false for an arrow already destroyed by a touch or
            // the timer, so Destroy isn't called on it a second time.
            if (mArrow)
            {
                Object.Destroy(mArrow);
                mArrow = null;
            }
        }

        void ShowArrow(string target)
        {
            // Only LeftJoystick, ShootButton, AbilityButton and SelectHeroButton show an arrow;
            // the other listed names and any unknown name do nothing.
            switch (target)
            {
                case "LeftJoystick":
                    ShowArrow(GameGuide.Instance.GetImageByType(ButtonType.LeftJoystick));
                    break;
                case "ShootButton":
                    ShowArrow(GameGuide.Instance.GetImageByType(ButtonType.ShootButton));
                    break;
                case "Weapon1":
                    break;
                case "Weapon2":
                    break;
                case "AbilityButton":
                    ShowArrow(GameGuide.Instance.GetImageByType(ButtonType.AbilityButton));
                    break;
                case "SwitchButton":
                    break;
                case "Pause":
                    break;
                case "Soul":
                    break;
                case "Gold":
                    break;
                case "Armor":
                    break;
                case "Health":
                    break;
                case "SelectHeroButton":
                    ShowArrow(GameGuide.Instance.GetImageByType(ButtonType.SelectHeroButton));
                    break;

            }
        }

        void OnPointerDownEvent(UITouchDetector btn)
        {
            Object.Destroy(mArrow);
        }

        void OnDurationElapsed()
        {
            Object.Destroy(mArrow);
        }
    }
}

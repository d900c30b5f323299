/*
 * Three guide steps point the shared HighlightMask of GameGuide at a spot: a map position, a named
 * target object, or one of the on-screen buttons. Each focuses the mask and subscribes its
 * Complete to the mask's OnTargetTouched. When a positive Duration is set, each also asks the mask
 * to end the highlight after that many seconds. The overridden Complete unsubscribes before
 * calling the base, so a finished step no longer reacts when a later step reuses the same mask.
 * Diameter defaults to zero, and Duration defaults to -1, which means no timed end.
 */
using System;
using System.Globalization;
using Board;
using KVLib;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace Rebellion.GameGuide
{
    public class HighLightPosStep : GuideOperator
    {
        /// <summary>
        /// Optional settings keep their defaults when absent: MapIndex is 0 and Position is (0,0).
        /// </summary>
        private int _mapIndex;

        private Vector2 _focusLocalPosition;

        private float _diameter;

        private float _duration = -1;

        public HighLightPosStep(KeyValue kv) : base(kv)
        {
            var t = kv["MapIndex"];
            if (t != null)
            {
                _mapIndex = t.GetInt();
            }

            t = kv["Position"];
            if (t != null)
            {
                // Position is "x,y", for example "1.5,-2". It needs both parts, and float.Parse
                // uses the invariant culture.
                var arr = t.Value.Split(new[] {','});
                _focusLocalPosition = new Vector2(float.Parse(arr[0], CultureInfo.InvariantCulture), float.Parse(arr[1], CultureInfo.InvariantCulture));
            }

            t = kv["Diameter"];
            if (t != null)
            {
                _diameter = t.GetFloat();
            }

            t = kv["Duration"];
            if (t != null)
            {
                _duration = t.GetFloat();
            }
        }

        public override void Execute()
        {
            // Position is an offset from the room's tilemap origin. A tilemap at (10,5) with
            // Position "1.5,-2" focuses the world point (11.5,3).
            var position = (Vector2) MapSystem.Instance2.Maps.GetRoom(_mapIndex).Tilemap.transform.position + _focusLocalPosition;
            var hl = GameGuide.Instance.HighlightMask;
            hl.FocusPosition(position, _diameter, HighLightFocusTarget.Direction2.up);
            hl.OnTargetTouched += Complete;

            if (_duration > 0)
            {
                hl.EndHightLightDelay(_duration);
            }
        }

        protected override void Complete()
        {
            // Removing the handler before the base call stops the shared mask from calling this
            // finished step again on a later touch.
            GameGuide.Instance.HighlightMask.OnTargetTouched -= Complete;
            base.Complete();
        }
    }

    public class HighLightStep : GuideOperator
    {
        private string _targetName;
        private float _diameter;
        private float _duration = -1;

        public HighLightStep(KeyValue kv) : base(kv)
        {
            var t = kv["TargetName"];
            // TargetName has no null check, unlike the optional settings, so it must be present.
            _targetName = t.Value;

            t = kv["Diameter"];
            if (t != null)
            {
                _diameter = t.GetFloat();                
            }

            t = kv["Duration"];
            if (t != null)
            {
                _duration = t.GetFloat();
            }
        }

        public override void Execute()
        {
            // The target's position is read only once, here; the focus does not follow the target
            // if it moves afterwards.
            var t = GameGuide.Instance.GetTarget(_targetName).transform;
            var hl = GameGuide.Instance.HighlightMask;
            hl.FocusPosition((Vector2) t.position, _diameter, HighLightFocusTarget.Direction2.up);
            hl.OnTargetTouched += Complete;

            if (_duration > 0)
            {
                hl.EndHightLightDelay(_duration);
            }
        }

        protected override void Complete()
        {
            GameGuide.Instance.HighlightMask.OnTargetTouched -= Complete;
            base.Complete();
        }
    }

    public class HighLightUIStep : GuideOperator
    {
        private string _btnName;
        private float _diameter;
        private float _duration = -1;

        public HighLightUIStep(KeyValue kv) : base(kv)
        {
            var t = kv["TargetType"];
            // The button name is read from the TargetType setting, not TargetName, and it must be
            // present.
            _btnName = t.Value;

            t = kv["Diameter"];
            if (t != null)
            {
                _diameter = t.GetFloat();  
            }
            

            t = kv["Duration"];
            if (t != null)
            {
                _duration = t.GetFloat();
            }
        }

        public override void Execute()
        {
            HighLightBtn(_btnName);
        }

        void HighLight(Image image)
        {
            var hl = GameGuide.Instance.HighlightMask;

            var corners = new Vector3[4];
            image.rectTransform.GetWorldCorners(corners);
            // GetWorldCorners fills the corners as bottom-left, top-left, top-right, bottom-right,
            // so this is the rectangle's midpoint. Corners from x 100 to 300 and y 50 to 90 give
            // (200,70).
            var center = new Vector3(
                corners[0].x + (corners[3].x - corners[0].x) / 2f,
                corners[0].y + (corners[1].y - corners[0].y) / 2f,
                corners[0].z + (corners[2].z - corners[0].z) / 2f);

            Vector2 screenPoint;
            var canva = image.GetComponentInParent<Canvas>();
            // A canvas rendered by a camera needs the world point projected to pixels. Without a
            // camera, as for an overlay canvas, the world coordinates already are screen pixels.
            if (canva.worldCamera)
            {
                screenPoint = canva.worldCamera.WorldToScreenPoint(center);
            }
            else
            {
                screenPoint = center;
            }
           
            
            hl.FocusScreenPoint(screenPoint, _diameter, HighLightFocusTarget.Direction2.up);
            hl.OnTargetTouched += Complete;

            if (_duration > 0)
            {
                hl.EndHightLightDelay(_duration);
            }
        }

        /// <summary>
        /// Only these four names highlight anything. Any other name leaves the mask untouched, and
        /// Complete is never subscribed.
        /// </summary>
        void HighLightBtn(string btnName)
        {
            switch (btnName)
            {
                case "LeftJoystick":
                    HighLight(GameGuide.Instance.GetImageByType(ButtonType.LeftJoystick));
                    break;
                case "ShootButton":
                    HighLight(GameGuide.Instance.GetImageByType(ButtonType.ShootButton));
                    break;
                case "AbilityButton":
                    HighLight(GameGuide.Instance.GetImageByType(ButtonType.AbilityButton));
                    break;
                case "SelectHeroButton":
                    HighLight(GameGuide.Instance.GetImageByType(ButtonType.SelectHeroButton));
                    break;
            }
        }
        protected override void Complete()
        {
            GameGuide.Instance.HighlightMask.OnTargetTouched -= Complete;
            base.Complete();
        }
    }
}

/*
 * Three guide steps put an arrow where the player should go. IndicatePosStep and
 * IndicateTargetStep spawn an Arrow prefab under the map parent, with a circular trigger whose
 * radius is half of Diameter. They complete when a hero unit's collider is reported by the
 * trigger, or when a positive Duration runs out, and in both cases they unsubscribe their handler
 * and despawn the arrow. IndicateUIPosStep places a GuideArrow on the guide canvas instead and
 * completes immediately, leaving the arrow until it is touched or its time ends.
 */
using System;
using System.Globalization;
using Board;
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;
using Utils;

namespace Rebellion.GameGuide
{
    public class IndicatePosStep : GuideOperator
    {
        private int _mapIndex;

        private Vector2 _focusLocalPosition;

        private float _diameter;

        private float _duration = -1;

        /// <summary>
        /// Each setting is read in its own block only to scope the variable t. Missing settings
        /// keep MapIndex 0, Position (0,0), Diameter 0 and Duration -1.
        /// </summary>
        public IndicatePosStep(KeyValue kv) : base(kv)
        {
            {
                var t = kv["MapIndex"];
                if (t != null)
                {
                    _mapIndex = t.GetInt();
                }
            }

            {
                var t = kv["Position"];
                if (t != null)
                {
                    var arr = t.Value.Split(new[] {','});
                    _focusLocalPosition = new Vector2(float.Parse(arr[0], CultureInfo.InvariantCulture), float.Parse(arr[1], CultureInfo.InvariantCulture));
                }
            }

            {
                var t = kv["Diameter"];
                if (t != null)
                {
                    _diameter = t.GetFloat();
                }
            }

            {
                var t = kv["Duration"];
                if (t != null)
                {
                    _duration = t.GetFloat();
                }
            }
        }

        public override void Execute()
        {
            TriggerEventDetector triggerEventDetector = null;
            var arrow = GameObject.Instantiate(AssetBundleManager.LoadAsset<GameObject>("guide/Arrow"));
            arrow.transform.SetParent(MapSystem.Instance2.MapParent.transform, false);
            var position = (Vector2) MapSystem.Instance2.Maps.GetRoom(_mapIndex).Tilemap.transform.position + _focusLocalPosition;
            arrow.transform.position = position;
            // The collider radius is half the diameter, so Diameter 3 gives a trigger radius of
            // 1.5 world units around the point.
            arrow.GetComponent<CircleCollider2D>().radius = _diameter / 2;

            triggerEventDetector = arrow.GetComponent<TriggerEventDetector>();

            // One handler serves enter, stay and exit, so a hero already standing in the circle
            // when the arrow appears can still complete the step on a stay report.
            triggerEventDetector.TriggerEntered += OnEnterTrigger;
            triggerEventDetector.TriggerStayed += OnEnterTrigger;
            triggerEventDetector.TriggerExited += OnEnterTrigger;
            if (_duration > 0)
            {
                // The timer runs as a coroutine on the arrow's own detector component, so it stops
                // if that object is destroyed or deactivated first.
                triggerEventDetector.StartCoroutine(CoroutineHelper.WaitSecondsThen(_duration, () =>
                {
                    Complete();
                    triggerEventDetector.TriggerEntered -= OnEnterTrigger;
                    triggerEventDetector.TriggerStayed -= OnEnterTrigger;
                    triggerEventDetector.TriggerExited -= OnEnterTrigger;
                    TrashMan.despawn(triggerEventDetector.gameObject);
                }));
            }
        }

        void OnEnterTrigger(TriggerEventDetector td, Collider2D col)
        {
            // Only colliders under a UnitController whose Data.TargetType is Hero count. Creeps
            // and other colliders are ignored, and the arrow stays.
            var unit = col.GetComponentInParent<UnitController>();
            if (unit && unit.Data.TargetType == UnitKind2.Hero)
            {
                Complete();
                td.TriggerEntered -= OnEnterTrigger;
                td.TriggerStayed -= OnEnterTrigger;
                td.TriggerExited -= OnEnterTrigger;
                TrashMan.despawn(td.gameObject);
            }
        }
    }

    public class IndicateTargetStep : GuideOperator
    {
        private string _targetName;
        private float _diameter;
        private float _duration = -1;
        private GameObject _arrow;

        public IndicateTargetStep(KeyValue kv) : base(kv)
        {
            var t = kv["TargetName"];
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
            TriggerEventDetector triggerEventDetector = null;
            // Arrows left by earlier IndicateTargetStep operators returned from
            // GetDequeueOperators are destroyed first, so only this step's arrow is shown.
            foreach (var oper in GameGuide.Instance.GetDequeueOperators<IndicateTargetStep>())
            {
                oper.Cleanup();
            }
            // The arrow is placed at the target's current position and parented to the map, not to
            // the target, so it stays put if the target moves.
            var transform = GameGuide.Instance.GetTarget(_targetName).transform;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("guide/Arrow");
            _arrow = GameObject.Instantiate(prefab);
            _arrow.transform.SetParent(MapSystem.Instance2.MapParent.transform, false); 
            _arrow.transform.position = transform.position;
            _arrow.GetComponent<CircleCollider2D>().radius = _diameter / 2;

            triggerEventDetector = _arrow.GetComponent<TriggerEventDetector>();

            triggerEventDetector.TriggerEntered += OnEnterTrigger;
            triggerEventDetector.TriggerStayed += OnEnterTrigger;
            triggerEventDetector.TriggerExited += OnEnterTrigger;
            if (_duration > 0)
            {
                triggerEventDetector.StartCoroutine(CoroutineHelper.WaitSecondsThen(_duration, () =>
                {
                    Complete();
                    triggerEventDetector.TriggerEntered -= OnEnterTrigger;
                    triggerEventDetector.TriggerStayed -= OnEnterTrigger;
                    triggerEventDetector.TriggerExited -= OnEnterTrigger;
                    TrashMan.despawn(triggerEventDetector.gameObject);
                }));
            }
        }

        /// <summary>
        /// Unity's overloaded bool check also treats an already destroyed arrow as absent, and
        /// clearing the field makes repeated calls do nothing.
        /// </summary>
        public override void Cleanup()
        {
            if (_arrow)
            {
                GameObject.Destroy(_arrow);
                _arrow = null;
            }
        }

        void OnEnterTrigger(TriggerEventDetector td, Collider2D col)
        {
            var unit = col.GetComponentInParent<UnitController>();
            if (unit && unit.Data.TargetType == UnitKind2.Hero)
            {
                Complete();
                td.TriggerEntered -= OnEnterTrigger;
                td.TriggerStayed -= OnEnterTrigger;
                td.TriggerExited -= OnEnterTrigger;
                TrashMan.despawn(td.gameObject);
            }
        }
    }

    public class IndicateUIPosStep : GuideOperator
    {
        private int _mapIndex;

        private Vector2 _focusLocalPosition;

        private float _diameter;

        private float _duration = -1;

        public IndicateUIPosStep(KeyValue kv) : base(kv)
        {
            {
                var t = kv["MapIndex"];
                if (t != null)
                {
                    _mapIndex = t.GetInt();
                }
            }

            {
                var t = kv["Position"];
                if (t != null)
                {
                    var arr = t.Value.Split(new[] {','});
                    _focusLocalPosition = new Vector2(float.Parse(arr[0], CultureInfo.InvariantCulture), float.Parse(arr[1], CultureInfo.InvariantCulture));
                }
            }

            {
                var t = kv["Diameter"];
                if (t != null)
                {
                    _diameter = t.GetFloat();
                }
            }

            {
                var t = kv["Duration"];
                if (t != null)
                {
                    _duration = t.GetFloat();
                }
            }
        }

        public override void Execute()
        {
            var prefab = AssetBundleManager.LoadAsset<GameObject>("guide/GuideArrow");
            var newArrow = GameObject.Instantiate(prefab);
            newArrow.transform.SetParent(GameGuide.Instance.transform,false);
            var position = (Vector2) MapSystem.Instance2.Maps.GetRoom(_mapIndex).Tilemap.transform.position + _focusLocalPosition;

            // The world point is turned into a local position on the guide canvas. The arrow is
            // then lifted by half the diameter so it sits above the spot; for example, Diameter
            // 100 lifts it 50 units.
            GameGuide.Instance.HighlightMask.WorldToCanvasPos(position, out var localPos);
            ((RectTransform) newArrow.transform).localPosition = localPos + new Vector3(0, (_diameter / 2));

            // The touch area is a square with sides equal to Diameter. A touch or the Duration
            // timer only destroys the arrow and plays no part in completing the step.
            var ut = newArrow.GetComponentInChildren<UITouchDetector>();
            ((RectTransform) ut.transform).sizeDelta = new Vector2(_diameter, _diameter);
            ut.Touched += detector =>
            {
                GameObject.Destroy(newArrow);
            };


            if (_duration > 0)
            {
                ut.StartCoroutine(CoroutineHelper.WaitSecondsThen(_duration, () =>
                {
                    GameObject.Destroy(newArrow);
                }));
            }

            // Completing here lets the guide go on at once without waiting for a touch. With no
            // positive Duration, the arrow stays until it is touched.
            Complete();
        }
    }
    
    
}

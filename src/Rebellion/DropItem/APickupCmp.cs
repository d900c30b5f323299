/*
 * Pickup behaviour for a dropped item. The base class caches the sibling DropItemCmp in Awake and
 * a child Collider2D in OnEnable, lets the trigger be switched, and raises Picked with the
 * collector and drop component. AutoPickupCmp starts a flight to a hero when a hero's collider
 * enters its trigger, or toward a set owner, either at once or after CreepsCleared if the map
 * doors can't open yet. FlyToTarget disables the trigger and moves the item each frame along a
 * quadratic Bezier curve toward the target's center through a coroutine. On arrival it re-enables
 * the trigger and tries the pickup, which charges gold when PickupCost is positive, hands the item
 * to the hero and despawns the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Promises;
using Rebellion.AssetBundles;

namespace Rebellion.DropItem
{
    [RequireComponent(typeof(DropItemCmp))]
    public abstract class APickupCmp : MonoBehaviour
    {
        /// <summary>
        /// EnableTrigger reads this without a null check, so OnEnable must have found a collider
        /// before the trigger is switched.
        /// </summary>
        protected Collider2D TriggerCollider;
        protected DropItemCmp DropComponent;
        public event Action<Unit2, DropItemCmp> Picked;
        /// <summary>
        /// Gold charged when the item is picked up; zero or less makes the pickup free, because
        /// TryPickUp only checks gold when the cost is above zero.
        /// </summary>
        private int _pickupCost; public int PickupCost { get { return _pickupCost; } set { _pickupCost = value; } }
        protected virtual void Awake()
        {
            DropComponent = GetComponent<DropItemCmp>();
        }
        protected virtual void OnEnable()
        {
            // Searches only when no collider is cached, so a collider found or assigned earlier is
            // kept across disable and enable cycles.
            if (TriggerCollider == null)
            {
                TriggerCollider = GetComponentInChildren<Collider2D>();
            }
        }
        public void EnableTrigger(bool enable)
        {
            TriggerCollider.enabled = enable;
        }
        protected void RaisePicked(Unit2 collector)
        {
            Picked?.Invoke(collector, DropComponent);
        }
        /// <summary>
        /// TryPickUp calls this right after raising Picked, so no handler stays attached once the
        /// object is despawned.
        /// </summary>
        public virtual void ClearEvent()
        {
            Picked = null;
        }
    }
    [AddComponentMenu("DropItem/AutoPickupCmp")]
    public class AutoPickupCmp : APickupCmp
    {
        [TooltipAttribute("贝塞尔曲线第一个点到第二个点的连线在起点终点连线上的投影长度与起点终点连线长度的比值")]
        public float BezierPos1Ratio = 0.8f;
        [TooltipAttribute("贝塞尔曲线第一个点到第二个点的连线在起点终点连线上的投影点到第二个点的连线的长度")]
        public float BezierPos1Offset = 0.5f;
        /// <summary>
        /// Units per second, used only once to fix the flight's duration from the starting
        /// distance: 6 units at 12 gives 0.5 seconds.
        /// </summary>
        public float FlySpeed = 12f;
        private Unit2 _owner;
        public void SetPickupRadius(float radius)
        {
            // Resizes the first CircleCollider2D found on this object or its children.
            GetComponentInChildren<CircleCollider2D>().radius = radius;
        }

        private void Start()
        {
            // Forwards a child detector's trigger events to the same handler that triggers on this
            // object use, so a hero entering either collider starts the flight.
            TriggerEventDetector component = GetComponentInChildren<TriggerEventDetector>();
            if ((bool)component)
            {
                component.TriggerEntered += delegate(TriggerEventDetector detector, Collider2D other)
                {
                    OnTriggerEnter2D(other);
                };
            }
        }
        protected void OnTriggerEnter2D(Collider2D other)
        {
            UnitController component = other.GetComponent<UnitController>();
            // Only hero units start the flight. Other colliders, and objects with no
            // UnitController, are ignored.
            if (!component || component.Data.Kind != UnitKind2.Hero)
            {
                return;
            }
            FlyToTarget(component.Data);
        }
        /// <summary>
        /// With doors already openable the item flies at once. Otherwise it waits for
        /// CreepsCleared, and removing the handler before adding it keeps a single subscription
        /// when this is called more than once.
        /// </summary>
        public void SetOwner(Unit2 owner)
        {
            if (owner == null)
            {
                Debug.LogError("SetOwner null");
                return;
            }
            _owner = owner;
            if (MapSystem.Instance2.CanOpenCurrentMapDoors())
            {
                FlyToOwner();
                return;
            }
            UnitSpawnMgr.Instance.CreepsCleared -= FlyToOwner;
            UnitSpawnMgr.Instance.CreepsCleared += FlyToOwner;
        }
        private void FlyToOwner()
        {
            if (_owner != null)
            {
                FlyToTarget(_owner);
                return;
            }
            Debug.LogError("no owner");
        }
        public IPromise2 FlyToTarget(Unit2 collector)
        {
            // Drops any pending owner subscription, so a flight started by a trigger can't be
            // followed by a second flight when the creeps are cleared.
            UnitSpawnMgr.Instance.CreepsCleared -= FlyToOwner;
            if (collector == null)
            {
                collector = GameController.Instance.HeroEntity;
            }
            UnitController unitController = collector.GetController();
            if (unitController == null)
            {
                collector = GameController.Instance.HeroEntity;
                unitController = collector.GetController();
            }
            // A null collector, or one with no controller, falls back to the hero entity. If that
            // has no controller either, the method returns null instead of a promise, so callers
            // must check for it.
            if (unitController == null)
            {
                return null;
            }
            Promise promise = new Promise();
            // Keeps heroes passing through during the flight from starting another flight; the
            // trigger is switched back on when the item arrives.
            EnableTrigger(enable: false);
            Vector3 startPosition = base.transform.position;
            ModelCmp target = unitController.GetComponent<ModelCmp>();
            // The duration is fixed from the starting distance, but the target may keep moving. If
            // the item already sits on the center, the duration is zero and the first step ends
            // the flight.
            float duration = (target.Center - startPosition).magnitude / FlySpeed;
            float startTime = Time.time;
            // Chooses at random which side of the straight line the curve bulges toward.
            bool clockwise = UnityEngine.Random.value > 0.5f;
            StepDelegate func = delegate ()
            {
                if (Time.time >= startTime + duration)
                {
                    return true;
                }
                // Recomputed every frame so the curve follows the moving target, while the start
                // point stays fixed.
                Vector3 toTarget = target.Center - startPosition;
                // (y, -x) is toTarget turned a quarter turn clockwise: with toTarget (10, 0) and
                // offset 0.5, clockwise gives (0, -5) and the other branch gives (0, 5).
                Vector3 sideOffset = (
                    clockwise
                        ? new Vector3(toTarget.y * BezierPos1Offset, (0f - toTarget.x) * BezierPos1Offset)
                        : new Vector3((0f - toTarget.y) * BezierPos1Offset, toTarget.x * BezierPos1Offset)
                );
                // With the numbers above and a ratio of 0.8, the control point lies at start + (8,
                // -5) on the clockwise side.
                Vector3 controlPoint = startPosition + toTarget * BezierPos1Ratio + sideOffset;
                // t runs from 0 up to just below 1. The step that finds time is up returns before
                // moving, so the item stays at its last sampled point.
                base.transform.position = QuadraticBezier(startPosition, controlPoint, target.Center, (Time.time - startTime) / duration);
                return false;
            };
            // Runs the step once per frame until it reports done, then runs the arrival callback.
            StartCoroutine(
                RunUntilDone(
                    func,
                    delegate
                    {
                        // The trigger is re-enabled before the pickup attempt, so if the pickup
                        // fails the item stays in place and a hero entering again starts a new
                        // flight.
                        EnableTrigger(enable: true);
                        TryPickUp(collector);
                        // Resolves whether or not the pickup succeeded.
                        promise.Resolve();
                    }
                )
            );
            return promise;
        }
        private void TryPickUp(Unit2 collector)
        {
            GoldCmp gold = null;
            if (PickupCost > 0)
            {
                gold = collector.GetSceneComponent<GoldCmp>();
                if (gold.CurrentGold() < PickupCost)
                {
                    // Shows a message with the cost appended and leaves the item in place.
                    Singleton<DialogManager>.Instance2.Find<GameMessageUI>(null).Show("金币不足" + PickupCost, 3f);
                    return;
                }
            }
            // Gold is taken only after the hero accepts the item. After that, Picked is raised
            // before its handlers are cleared and the object is despawned.
            if (collector.GetSceneComponent<HeroCmp>().PickUpItem(DropComponent.Item, base.transform.position))
            {
                if (gold != null)
                {
                    gold.ConsumeGold(PickupCost);
                }
                RaisePicked(collector);
                ClearEvent();
                TrashMan.despawn(base.gameObject);
                _owner = null;
            }
        }
        /// <summary>
        /// The step is checked before the first yield, so a step that is already done completes in
        /// the same frame; yield return 0 waits one frame.
        /// </summary>
        private IEnumerator RunUntilDone(StepDelegate step, Action onComplete)
        {
            while (true)
            {
                if (step())
                {
                    break;
                }
                yield return 0;
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Two nested linear blends (de Casteljau). At t = 0.5 the result is 0.25·start +
        /// 0.5·control + 0.25·end.
        /// </summary>
        private Vector3 QuadraticBezier(Vector3 start, Vector3 control, Vector3 end, float t)
        {
            Vector3 a = (1f - t) * start + t * control;
            Vector3 b = (1f - t) * control + t * end;
            return (1f - t) * a + t * b;
        }
        /// <summary>
        /// Returns true once the animation is finished.
        /// </summary>
        public delegate bool StepDelegate();
    }
}

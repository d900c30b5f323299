/*
 * Marks an object that heroes can pick up. When a unit of the configured kind that also has a hero
 * component enters the trigger collider, the object registers itself with that hero and raises the
 * enter event. It unregisters and raises the exit event when that unit leaves. Pick-up, outline
 * and range changes are only forwarded as events for other components. The collider is fetched in
 * Awake, which Unity runs before OnEnable, so the enable handling can use it.
 */
namespace Rebellion
{
    using System;
    using UnityEngine;

#pragma warning disable 0649

    public sealed class Pickable : MonoBehaviour, IPickUpTarget
    {
        #region Property
        public bool ActiveOnEnable = true;
        #endregion

        #region Event
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event Action<UnitController> EnterRangeEvent = delegate { };

        public event Action<UnitController> ExitRangeEvent = delegate { };

        public event Action<UnitController> PickedUpEvent = delegate { };

        public event Action<bool> OutlineEvent = delegate { };

        #endregion

        #region Variable
        [SerializeField]
        private UnitKind2 _interactiveUnitType = UnitKind2.Hero;
        private Collider2D _collider;
        /// <summary>
        /// Holds the collider of the hero currently in range, so disabling or destroying can send a
        /// matching exit. Only one is kept, so a second entering hero replaces the first.
        /// </summary>
        private Collider2D _enteredCollider;


        #endregion

        #region Private Function
        /// <summary>
        /// 激活触发
        /// </summary>
        /// <param name="active"></param>
        public void ActivePick(bool active)
        {
            _collider.enabled = active;
        }

        /// <summary>
        /// 启动激活触发
        /// </summary>
        void OnEnable()
        {
            // With ActiveOnEnable false, re-enabling leaves the collider as ActivePick last set
            // it.
            if (ActiveOnEnable)
            {
                _collider.enabled = true;
            }
        }
        #endregion

        #region Public Function
        /// <summary>
        /// 是否启用高光显示
        /// </summary>
        public void EnableOutLine(bool enable)
        {
            OutlineEvent(enable);
        }

        /// <summary>
        /// 事件（触发后）
        /// </summary>
        /// <param name="picker"></param>
        public void OnPickUp(UnitController picker)
        {
            PickedUpEvent(picker);
        }
        #endregion

        #region Unity API
        void Awake()
        {
            _collider = GetComponent<Collider2D>();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            var unit = other.GetComponentInParent<UnitController>();

            // Units of another kind, or without a hero component, are ignored on enter and on exit
            // alike.
            if (unit && unit.Data.IsAnyKindOf(_interactiveUnitType))
            {
                HeroCmp heroCmp = unit.GetComponent<HeroCmp>();
                if (heroCmp)
                {
                    _enteredCollider = other;
                    heroCmp.RegisterPickUpEvent(this);
                    EnterRangeEvent(unit);
                }
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            var unit = other.GetComponentInParent<UnitController>();

            if (unit && unit.Data.IsAnyKindOf(_interactiveUnitType))
            {
                HeroCmp heroCmp = unit.GetComponent<HeroCmp>();
                if (heroCmp)
                {
                    _enteredCollider = null;
                    heroCmp.UnRegisterPickUpEvent(this);
                    ExitRangeEvent(unit);
                }
            }
        }

        void OnDisable()
        {
            // Sends a synthetic exit for the tracked collider, so the hero drops its registration
            // and listeners get the exit event.
            if (_enteredCollider)
            {
                OnTriggerExit2D(_enteredCollider);
            }
        }

        void OnDestroy()
        {
            if (_enteredCollider)
            {
                OnTriggerExit2D(_enteredCollider);
            }
        }
        #endregion
    }

}

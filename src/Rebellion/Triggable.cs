/*
 * Wraps a 2D trigger collider and raises UnitEntered and UnitExited only for units whose data
 * matches the configured kind. It remembers the last qualifying collider, so disabling or
 * destroying the component still sends a matching exit event.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    ///     可触发器
    ///     对状态可变对象      
    /// </summary>
    public sealed class Triggable : MonoBehaviour
    {
        [SerializeField] private UnitKind2         _interactiveUnitType = UnitKind2.Hero;   // 可交互单位类型
        private                  Collider2D        _collider;
        /// <summary>
        /// Only one collider is kept: a second qualifying unit replaces the first, and any
        /// qualifying exit clears it.
        /// </summary>
        private                  Collider2D        _currentCollider;
        
        #region event

        public event Action<UnitController> UnitEntered;   // 进入触发区域
        public event Action<UnitController> UnitExited;    // 离开触发区域

        #endregion
        
        // ========================================

        #region function

        private void Awake()
        {
            // cache
            _collider = GetComponent<Collider2D>();
        }
        
        /// <summary>
        /// 可触发区域 启用或禁用
        /// </summary>
        public void ActiveTrigge(bool active)
        {          
            // Relies on Awake having cached the collider, and toggles only that cached Collider2D.
            _collider.enabled = active;
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Searches the other collider's parents as well, so hits on a unit's child colliders
            // still count.
            UnitController unit = other.GetComponentInParent<UnitController>();
            if (unit && unit.Data.IsAnyKindOf(_interactiveUnitType))
            {
                _currentCollider = other;
                UnitEntered?.Invoke(unit);                   
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            UnitController unit = other.GetComponentInParent<UnitController>();
            if (unit && unit.Data.IsAnyKindOf(_interactiveUnitType))
            {
                _currentCollider = null;
                UnitExited?.Invoke(unit);                
            }
        }

        private void OnDisable()
        {
            // Replays the exit for the remembered collider so listeners are not left thinking a
            // unit is still inside.
            if (_currentCollider)
            {
                OnTriggerExit2D(_currentCollider);
            }
        }
        
        private void OnDestroy()
        {
            if (_currentCollider)
            {
                OnTriggerExit2D(_currentCollider);
            }
        }
        
        #endregion       
    }
}

/*
 * Pooled event-argument objects handed to modifier events. Each is filled by an Initialize method
 * that returns the instance, so a pooled object can be fetched and filled in one expression. Reset
 * clears only reference-typed properties. Vector3 properties keep their last value until the next
 * Initialize.
 */
using LitJson;
using Rebellion.Item;
using Rebellion.MessageCenter;
using Rebellion.Util;
using System;
using Utils;
using UnityEngine;

namespace Rebellion.Abilities
{
    public sealed class UnitEventArgs : EventArgs, IPoolable
    {
        public Unit2 Unit { get; private set; }
        /// <summary>
        /// Returning this allows ObjectPool&lt;UnitEventArgs&gt;.Get().Initialize(unit) in one
        /// chained expression, as SwordsmanAbility does.
        /// </summary>
        public UnitEventArgs Initialize(Unit2 unit)
        {
            Unit = unit;
            return this;
        }

        public void Reset()
        {
            Unit = null;
        }
    }

    public sealed class PositionEventArgs : EventArgs, IPoolable
    {
        public Vector3 Position { get; private set; }

        public PositionEventArgs Initialize(Vector3 position)
        {
            Position = position;
            return this;
        }

        /// <summary>
        /// Nothing is cleared. Position is a value type and is overwritten by the next Initialize.
        /// </summary>
        public void Reset() { }
    }

    public sealed class DamageEventArgs : EventArgs, IPoolable
    {
        public Unit2 Unit { get; private set; }
        public DamageInfo Damage { get; private set; }

        public DamageEventArgs Initialize(Unit2 unit, DamageInfo damage)
        {
            Unit = unit;
            Damage = damage;
            return this;
        }

        public void Reset()
        {
            Unit = null;
            Damage = null;
        }
    }

    public sealed class ItemEventArgs : EventArgs, IPoolable
    {
        public WeaponItem Item { get; private set; }

        public ItemEventArgs Initialize(WeaponItem item)
        {
            Item = item;
            return this;
        }

        public void Reset()
        {
            Item = null;
        }
    }

    /// <summary>
    /// 碰撞事件
    /// </summary>
    public sealed class ColliderEventArgs : EventArgs, IPoolable
    {
        public Collider2D Collider { get; private set; }
        public Unit2 Target { get; private set; }
        public Vector3 HitPoint { get; private set; }

        /// <summary>
        /// Collider is the collider that was hit, Target the unit it belongs to, and HitPoint the
        /// contact position.
        /// </summary>
        public ColliderEventArgs Initialize(Collider2D collider, Unit2 target, Vector3 hitPoint)
        {
            Collider = collider;
            Target = target;
            HitPoint = hitPoint;
            return this;
        }

        /// <summary>
        /// HitPoint is left as is, since a Vector3 holds no reference.
        /// </summary>
        public void Reset()
        {
            Collider = null;
            Target = null;
        }
    }

    public sealed class AttackEventArgs : EventArgs, IPoolable
    {
        public Unit2 Source { get; private set; }
        public Unit2 Target { get; private set; }
        public Vector3 Point { get; private set; }
        public DamageInfo Damage { get; private set; }

        /// <summary>
        /// Parameter order is source, target, damage, then point, which differs from the property
        /// order.
        /// </summary>
        public AttackEventArgs Initialize(Unit2 source, Unit2 target, DamageInfo damage, Vector3 point)
        {
            Source = source;
            Target = target;
            Damage = damage;
            Point = point;
            return this;
        }

        public void Reset()
        {
            Source = null;
            Target = null;
            Damage = null;
        }
    }
}

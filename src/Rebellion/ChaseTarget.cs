/*
 * Moves the unit in a straight line toward the target reported by its aim component, at the unit's
 * speed stat. It stops once within a stop distance read from a float stat. Init subscribes to the
 * aim events, so it must run before targets are reported; until a target is found, Update does
 * nothing.
 */
namespace Rebellion
{
    using UnityEngine;
    using Dralavo;

    public class ChaseTarget : UnitComponent, IInitializable
    {
        #region Interface
        Transform _target;
        float _moveSpeed;
        float _stopDistance;
        public ChaseTarget() { }
        #endregion
        /// <summary>
        /// If either stat is missing, its field stays 0. A speed of 0 means the unit never moves,
        /// and a stop distance of 0 means it chases until it reaches the target's position.
        /// </summary>
        public void Init(Unit2 unit)
        {
            var move = unit.FindComponent<Speed2>();
            if (move != null)
            {
                _moveSpeed = move.Value;
            }

            var aoe = unit.FindComponent<FloatStat2>();
            if (aoe != null)
            {
                _stopDistance = aoe.Value;
            }

            //find the target of aim
            var aim = GetComponent<AimTargetCmp>();
            if (aim)
            {
                aim.FindTargetEvent += OnFindTarget;
                aim.LoseTargetEvent += OnLoseTarget;
            }
        }

        void OnFindTarget(Unit2 target)
        {
            _target = target.GetController().transform;
        }

        void OnLoseTarget(Unit2 target)
        {
            _target = null;
        }

        void Update()
        {
            if (_target == null)
                return;
            var direction = _target.position - transform.position;

            // Squared lengths are compared to avoid a square root. For example, a stop distance of
            // 2 halts movement once the squared distance is 4 or less.
            if (direction.sqrMagnitude > _stopDistance * _stopDistance)
            {
                transform.position += _moveSpeed * direction.normalized * Time.deltaTime;
            }
        }
    }
}

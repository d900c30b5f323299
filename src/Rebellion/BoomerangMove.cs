/*
 * Flies a bullet straight out for the time it needs to cover the bullet's move range, then steers
 * it back to the fire point of the weapon that fired it and kills it on arrival. Move sets the
 * outbound timer, the range and the target. FixedUpdate advances the timer and moves the body
 * using the body, direction and speed fields from LinearMove. Trigger hits can end the outbound
 * leg early by pushing the timer to its end.
 */
using UnityEngine;
using Rebellion.Item;

namespace Rebellion
{
    public class BoomerangMove : LinearMove
    {
        public Transform Target;

        private BulletCollisionCmp collisionCmp;

        private DeathComponent deathCmp;

        private float outboundTimer;

        private float moveRange;

        private float outboundTime;

        public bool BackOnHit = true;
        private LifeTimeCmp lifeTimeCmp;
        protected override void Awake()
        {
            base.Awake();

            deathCmp = GetComponent<DeathComponent>();

            collisionCmp = GetComponent<BulletCollisionCmp>();

            lifeTimeCmp = GetComponent<LifeTimeCmp>();
        }

        public override void Move(Vector3 direction, float speed)
        {
            base.Move(direction, speed);

            outboundTimer = 0;

            if (!this._bulletCmp)
            {
                return;
            }

            // ReferenceEquals tests the plain C# reference and skips Unity's overloaded null check
            // for destroyed objects.
            if(!System.Object.ReferenceEquals(this._bulletCmp.AttachedItem, null))
            {
                var weapon = Singleton<InstanceIdRegistry>.Instance.GetItem<Rebellion.Item.WeaponController>(this._bulletCmp.AttachedItem.InstanceId);

                if (weapon)
                {
                    this.Target = weapon.GetComponent<FireCmp>().Firepoint;
                }

            }
            

            moveRange = _bulletCmp.GetMoveRange();

            // A range of 6 at speed 3 gives an outbound leg of 2 s.
            outboundTime = moveRange / speed;
        }

        private void FixedUpdate()
        {
            if (!_running)
            {
                return;
            }

            // The timer counts fixed steps. Inside FixedUpdate, Time.deltaTime equals the fixed
            // step, so each step moves speed times that step.
            if ((this.outboundTimer += Time.fixedDeltaTime) < this.outboundTime)
            {
                body.MovePosition(this.body.position + this.moveDirection * this.currentSpeed * Time.deltaTime);
            }
            else
            {
                // With no Target, this method no longer moves the bullet once the outbound leg
                // ends.
                if (Target)
                {
                    // 追踪目标
                    var toTarget = (Vector2)Target.position - body.position;

                    var speed = GetSpeed();

                    var arriveDistance = 0.34f;

                    // Arrival is tested per axis, so the bullet counts as home when both offsets
                    // are within 0.34 units, which forms a square rather than a circle.
                    if(Mathf.Abs(toTarget.x) > arriveDistance || Mathf.Abs(toTarget.y) > arriveDistance)
                    {
                        this.moveDirection = toTarget.normalized;

                        this.currentSpeed = speed;

                        // The bullet is re-aimed on every step at GetSpeed, so it follows a fire
                        // point that moves.
                        body.MovePosition(body.position + this.moveDirection * this.currentSpeed * Time.deltaTime);

                        if (this.SetRotationAtStartMove)
                        {
                            this.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(this.moveDirection.y, this.moveDirection.x) * Mathf.Rad2Deg);
                        }
                    }
                    else if(deathCmp)
                    {
                        deathCmp.Die(null, null, true);
                    }
                }
            }

        }

        public override float CalcLifeTime(float speed, float distance)
        {
            // Lifetime is four times the outbound time, which leaves room for the return leg; a
            // range of 6 at speed 3 gives 8 s.
            return moveRange / speed * 4;
        }

        public override float CalcMoveRange(float speed, float time)
        {
            return speed * time;
        }

        /// <summary>
        /// The outbound leg ends at once on any of three hits: a collider tagged as an object, a
        /// unit-tagged collider with no UnitController above it, or a unit the collision filter
        /// accepts.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!this.BackOnHit)
            {
                return;
            }

            if (other.CompareTag(Tags.ObjectTag))
            {
                this.outboundTimer = outboundTime;
            }
            else if (other.CompareTag(Tags.UnitTag))
            {
                var unit = other.GetComponentInParent<UnitController>();

                if (unit == null)
                {
                    this.outboundTimer = outboundTime;
                    return;
                }
                if (this.collisionCmp.Filter(unit.Data))
                {
                    this.outboundTimer = this.outboundTime;
                }
            }
        }

        
        private Vector3 QuadraticBezier(Vector3 start, Vector3 control, Vector3 end, float t)
        {
            var b = (1 - t) * start + t * control;
            var c = (1 - t) * control + t * end;
            var x = (1 - t) * b + t * c;
            return x;
        }

    }

}

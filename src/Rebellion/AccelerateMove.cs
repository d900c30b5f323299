/*
 * Moves a Rigidbody2D bullet in a straight line whose speed changes at a constant rate Acc, and
 * can cap that speed at SpeedLimit. Move and Reflect both go through ApplyMove. ApplyMove sets the
 * start velocity, the push that FixedUpdate keeps adding, the facing and the time until the cap is
 * reached. FixedUpdate then adds force on each physics step until that time has passed, and then
 * snaps the velocity to the cap. The Calc methods predict the same motion in closed form, so
 * callers get lifetime, range and speeds without simulating it. MotorLoad maps Acc to a value that
 * is reported through an event and put back to 1 on exit or disable.
 */
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class AccelerateMove : BaseMove
    {
        public bool flipxWhenLeft;


        #region Acceleration
        public float MotorMaxLoadAcc = 20;

        [Range(-100, 100)]
        public float Acc;

        public OneArgUnityEvent MotorLoadChange;

        private float motorLoad = 1;
        public float MotorLoad
        {
            get
            {
                return motorLoad;
            }

            private set
            {
                // Equal values return early, so listeners hear only about real changes. Because
                // the field starts at 1, an Acc of 0 never raises the event in Awake.
                if (motorLoad == value)
                {
                    return;
                }
                motorLoad = value;
                if (MotorLoadChange != null)
                {
                    MotorLoadChange.Invoke(motorLoad);
                }
            }

        }

        protected override void Awake()
        {
            base.Awake();

            body = GetComponent<Rigidbody2D>();

            // Positive Acc maps into (1, 3] and negative Acc into [0.5, 1), and both saturate at
            // MotorMaxLoadAcc. With the default 20, Acc 10 gives 1 + 0.5 * 2 = 2, and Acc -40
            // gives 1 - 1 * 0.5 = 0.5.
            if (Acc > 0)
            {
                MotorLoad = 1+Mathf.Min(Acc / MotorMaxLoadAcc, 1)*2;
            }
            else if(Acc == 0)
            {
                MotorLoad = 1;
            }
            else
            {
                MotorLoad = 1-Mathf.Min(-Acc / MotorMaxLoadAcc, 1) * 0.5f;
            }

        }

        #endregion

        #region SpeedLimit
        [Range(0.1f, 200)]
        public float SpeedLimit = 1;
        public bool EnableSpeedLimit = false;

        private Rigidbody2D body;

        public bool SolveCantReach = false;

        // 开始匀速运动时间
        private float speedLimitTime;

        /// <summary>
        /// Time.time of the last ApplyMove. FixedUpdate measures speedLimitTime from this point.
        /// </summary>
        private float speedLimitStartTime;

        /// <summary>
        /// Once this is true, FixedUpdate adds no force until the next ApplyMove clears it.
        /// </summary>
        private bool reachedSpeedLimit = false;

        /// <summary>
        /// Push per unit of mass along the move direction, set by ApplyMove as direction times Acc.
        /// </summary>
        private Vector2 accelerationForce;

        private Vector2 moveDirection;

        private void FixedUpdate()
        {
            // Nothing happens until BaseMove.Move sets _running, and nothing happens after Stop
            // clears it.
            if (!this._running)
            {
                return;
            }
            
            if(reachedSpeedLimit)
            {
                return;
            }


            // The switch is time based, counted from the last Move or Reflect. Once it triggers, no more force is
            // added for the rest of this move.
            if (EnableSpeedLimit && Time.time - speedLimitStartTime >= speedLimitTime)
            {
                // The velocity is rebuilt from moveDirection, so any direction a collision gave
                // the body is replaced by the direction of the last move.
                body.velocity = moveDirection * this.SpeedLimit;
                reachedSpeedLimit = true;
                return;
            }


            // The default force mode divides by mass, so scaling by body.mass makes the
            // acceleration equal Acc in units per second squared, whatever the mass.
            body.AddForce(accelerationForce * body.mass);
        }

        #endregion


        public override void Move(Vector3 direction, float speed)
        {
            base.Move(direction, speed);
            ApplyMove(direction, speed);
        }

        /// <summary>
        /// Move and Reflect both call this. It restarts the speed-limit clock, sets the velocity
        /// and push from the direction, orients the transform and, when the cap is on, works out
        /// how long until it is reached. The callers shown here pass a normalized direction, since
        /// direction scales both the speed and Acc.
        /// </summary>
        protected void ApplyMove(Vector3 direction, float speed)
        {
            reachedSpeedLimit = false;
            speedLimitStartTime = Time.time;
            body.velocity = direction * speed;
            accelerationForce = direction * this.Acc;
            moveDirection = direction;
            if (SetRotationAtStartMove)
            {
                // Points the z angle along the direction; for example, (0, 1) gives 90 degrees.
                this.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);

                // Leftward moves are mirrored by turning 180 degrees about x and negating the z
                // angle. Direction (-1, 1) gives z 135, so the rotation becomes (180, 0, -135).
                if (flipxWhenLeft)
                {
                    float c1 = 0;
                    int c2 = 1;
                    if (direction.x < 0)
                    {
                        c1 = 180;
                        c2 = -1;
                    }
                    float c3 = transform.rotation.eulerAngles.z;
                    this.transform.rotation = Quaternion.Euler(c1, 0, c2 * c3);
                }
            }
            else
            {
                // Without rotation, the object turns 180 degrees about y when moving left and
                // resets to identity otherwise.
                if (flipxWhenLeft)
                {
                    float c1 = 0;
                    if (direction.x < 0)
                    {
                        c1 = 180;
                    }
                    this.transform.rotation = Quaternion.Euler(0, c1, 0);
                }
            }

            if (EnableSpeedLimit)
            {
                speedLimitTime = CalcTimeToSpeedLimit(this.Acc, speed, this.SpeedLimit);
                // Zero means the start speed already equals the cap or Acc can never bring it
                // there. The velocity is then snapped to SpeedLimit at once and FixedUpdate adds
                // no force for this move; for example, speed 12, limit 5 and Acc 1 start at 5.
                if (speedLimitTime == 0)
                {
                    body.velocity = body.velocity.normalized * this.SpeedLimit;
                    reachedSpeedLimit = true;
                }
            }

            

        }

        /// <summary>
        /// Returns the seconds for speed to reach limit under acc. It returns 0 when the two are
        /// already approximately equal, when acc is zero, or when acc points away from the limit.
        /// Speed 2, limit 10 and acc 4 give 8 / 4 = 2; speed 10, limit 4 and acc -3 give -6 / -3 =
        /// 2.
        /// </summary>
        private static float CalcTimeToSpeedLimit(float acc, float speed, float limit)
        {
            float result;
            if (Mathf.Approximately(speed, limit))
            {
                result = 0;
            }
            else if (speed > limit)
            {
                if (Mathf.Approximately(acc, 0))
                {
                    result =  0;
                }
                else if (acc > 0)
                {
                    result =  0;
                }
                else
                {
                    result =  (limit - speed) / acc;
                }

            }
            else
            {
                if (Mathf.Approximately(acc, 0))
                {
                    result =  0;
                }
                else if (acc > 0)
                {
                    result = (limit - speed) / acc;
                }
                else
                {
                    result =  0;
                }
            }
            return result;
        }

        public override Vector3 GetVelocity()
        {
            return body.velocity;
        }

        public override bool Reflect(Vector3 normal)
        {
            // Only a velocity heading into the surface, more than 90 degrees from the normal, is
            // reflected. Otherwise the call returns false and nothing changes.
            if (Vector3.Angle(body.velocity, normal) > 90.0f)
            {
                var reflected = Vector3.Reflect(body.velocity, normal);
                // Restarts the move at the reflected speed, which also resets the speed-limit
                // clock and the rotation.
                ApplyMove(reflected.normalized, reflected.magnitude);

                _bulletCmp.AdjustShadowPosition(this._bulletCmp.ShadowHeight);
                return true;
            }
            return false;
        }

        public override void OnExit()
        {
            // Putting the load back to 1 raises MotorLoadChange if the load was different, before
            // the base disables the component.
            MotorLoad = 1;
            base.OnExit();
        }

        private void OnDisable()
        {
            MotorLoad = 1;
        }

        /// <summary>
        /// Finds the earliest non-negative t for distance = speed * t + 0.5 * acc * t², using the
        /// doubled form acc t² + 2 speed t - 2 distance = 0. For speed 2, acc 2 and distance 8, the
        /// discriminant is 16 + 128 = 144 and the roots are (-4 ± 12) / 4, that is 2 and -4, so t
        /// is 2. A negative discriminant means the body stops and turns back before covering the
        /// distance, so time becomes float.MaxValue and false is returned.
        /// </summary>
        private bool SolveTime(float speed, float distance, float acc, out float time)
        {
            if (acc == 0)
            {
                // With zero acc and zero speed this divides by zero, which gives infinity for a
                // positive distance.
                time = distance / speed;
                return true;
            }
            float discriminant = 4 * speed * speed + 8 * acc * distance;
            if (discriminant > 0)
            {
                var root = Mathf.Sqrt(discriminant);

                var time1 = (-2 * speed + root) / (2 * acc);
                var time2 = (-2 * speed - root) / (2 * acc);
                if (time1 < 0)
                {
                    if (time2 < 0)
                    {
                        time = 0f;
                    }
                    else
                    {
                        time = time2;
                    }
                }
                else
                {
                    if (time2 < 0)
                    {
                        if (time1 < 0)
                        {
                            time = 0f;
                        }
                        else
                        {
                            time = time1;
                        }
                    }
                    else
                    {
                        time = Mathf.Min(time1, time2);
                    }
                }
            }
            else if (discriminant == 0)
            {
                time = -speed / acc;
            }
            else
            {
                time = float.MaxValue;
                return false;
            }
            return true;
        }


        /// <summary>
        /// With the cap on, the distance covered while accelerating decides the case. If that
        /// distance already reaches the target, the quadratic gives the time; otherwise the rest is
        /// travelled at SpeedLimit. Speed 2, Acc 4 and limit 10 reach the cap after 2 s and 12
        /// units, so a distance of 32 takes 2 + 20 / 10 = 4 s. The bool from SolveTime is ignored,
        /// so an unreachable distance returns float.MaxValue.
        /// </summary>
        public override float CalcLifeTime(float speed, float distance)
        {
            float timeToLimit;

            float time;
            if (EnableSpeedLimit)
            {
                timeToLimit = CalcTimeToSpeedLimit(this.Acc, speed, this.SpeedLimit);

                var accelerateTime = timeToLimit;

                var accelerateRange = speed * timeToLimit + 0.5f * this.Acc * timeToLimit * timeToLimit;


                if (accelerateRange >= distance)
                {
                    SolveTime(speed, distance, this.Acc, out time);
                    return time;
                }
                else
                {
                    var uniformTime = (distance - accelerateRange) / this.SpeedLimit;

                    return accelerateTime + uniformTime;

                }

            }
            else
            {
                float lifeTime;
                SolveTime(speed, distance, this.Acc, out lifeTime);
                return lifeTime;
            }



        }

        /// <summary>
        /// Uses the same two phases as CalcLifeTime, but maps time to distance. Speed 2, Acc 4 and
        /// limit 10 over 3 s give 12 units in the first 2 s plus 10 * 1 after that, so 22.
        /// </summary>
        public override float CalcMoveRange(float speed, float time)
        {
            if (EnableSpeedLimit)
            {
                // 达到限速时间
                var timeToLimit = CalcTimeToSpeedLimit(this.Acc, speed, this.SpeedLimit);

                if (timeToLimit >= time)
                {
                    return speed * time + 0.5f * this.Acc * time * time;
                }

                // 没达到限速部分位移
                var accelerateRange = speed * timeToLimit + 0.5f * this.Acc * timeToLimit * timeToLimit;

                // 增加匀速运动距离
                var uniformRange = this.SpeedLimit * (time - timeToLimit);

                return accelerateRange + uniformRange;
            }
            else
            {
                return speed * time + 0.5f * this.Acc * time * time;
            }
        }

        /// <summary>
        /// Before the time to the cap, speed grows linearly, so speed 2 with Acc 4 gives 6 after 1
        /// s. After that time, the speed is SpeedLimit.
        /// </summary>
        public override float CalcEndSpeed(float speed, float time)
        {

            if (EnableSpeedLimit)
            {
                var timeToLimit = CalcTimeToSpeedLimit(this.Acc, speed, this.SpeedLimit);

                if (timeToLimit >= time)
                {
                    return speed + this.Acc * time;
                }
                else
                {
                    return this.SpeedLimit;
                }
            }
            else
            {
                return speed + this.Acc * time;
            }

        }

        /// <summary>
        /// Unlike the other Calc methods, this uses the speedLimitTime stored by the last ApplyMove
        /// rather than recomputing it. It undoes only the accelerating part: a stored time of 2,
        /// Acc 4, speed 10 and time 5 give 10 - 8 = 2.
        /// </summary>
        public override float CalcStartSpeed(float speed, float time)
        {
            if (EnableSpeedLimit)
            {
                if(this.speedLimitTime >= time)
                {
                    return speed - this.Acc * time;
                }
                else
                {
                    return speed - this.Acc * this.speedLimitTime;
                }
            }
            else
            {
                return speed - this.Acc * time;
            }

        }

        /// <summary>
        /// Returns the direction from the last ApplyMove, which after Reflect is the reflected
        /// direction, not the live velocity's direction.
        /// </summary>
        public override Vector3 GetDirect()
        {
            return moveDirection;
        }

        public override float GetSpeed()
        {
            return body.velocity.magnitude;
        }
    }

}

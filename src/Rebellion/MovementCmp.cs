/*
 * Sets a unit's Rigidbody2D velocity each physics step as the sum of a walking velocity and a
 * knockback velocity that slows to zero at a constant rate. Update advances timed moves and
 * start-up acceleration, and asks the StateMachineCmp each frame whether a timed move may go on.
 * FixedUpdate writes the combined velocity. Init must run before any move, because speeds are read
 * from the unit's Speed2 model. A timed move reports its end through one stored callback, which
 * path following uses to chain legs; wall collisions bounce an active knockback.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class MovementCmp : UnitComponent, IInitializable, IDestroyListener
    {
        public bool enableTimeScale;
        /// <summary>
        /// None means not walking; Uniform keeps a steady speed with no end; UniformDuration counts
        /// a timer down; Startup ramps speed up and then switches to Uniform.
        /// </summary>
        public enum MoveState
        {
            None,
            Uniform,
            UniformDuration,
            Acceleration,
            Startup
        }
        public MoveMode Walk;
        public float DefaultMoveSpeed = 6;
        private MoveState CurrMoveType;
        private float CurrMoveDuration;
        private float Acceleration;
        private float CurrMoveSpeed;
        private float presetMoveSpeed = 5;
        private Speed2 currModel;
        /// <summary>
        /// Reads and writes go straight to the Speed2 model, so they fail with a null reference
        /// until Init has set it.
        /// </summary>
        public float MoveSpeed { get { return currModel.Value; } set { currModel.Value = value; } }
        public float MoveSpeedLimit { get { return currModel.Base; } }
        /// <summary>
        /// The setter normalizes, so callers may pass a vector of any length; Unity returns zero
        /// for a zero vector.
        /// </summary>
        public Vector2 MoveDirection
        {
            get { return currMoveDir; }
            set { currMoveDir = value.normalized; }
        }
        public Vector2 FacingDirection
        {
            get { return currFaceDir; }
            set { currFaceDir = value.normalized; }
        }
        private Vector2 currMoveDir = Vector2.right;
        private Vector2 currFaceDir = Vector2.right;
        private float MoveSpeedMul = 1;
        //Knockback配置
        private float Gravity = 50;
        public float CurrentSpeed { get { return CurrMoveSpeed; } }

        public bool IsKnockedBack { get { return currInKnockback; } }
        public float KnockbackDeceleration { get { return Gravity; } }
        public float KnockbackTimeLeft { get { return currKnockbackTime; } }
        public Vector2 KnockbackVelocity { get { return currKnockbackSpeed; } }
        /// <summary>
        /// Remaining distance under constant deceleration: (v/g)^2 * g/2 equals v^2/(2g), so 10
        /// units/s with Gravity 50 gives 1 unit.
        /// </summary>
        public float KnockbackDistance()
        {
            if (currInKnockback)
                return Mathf.Pow(currKnockbackSpeed.magnitude / Gravity, 2) * Gravity / 2;
            return 0;
        }

        /// <summary>
        /// With Gravity 50, the longest knockback covers 30^2/(2*50) = 9 units over 0.6 s.
        /// </summary>
        public const float KnockbackSpeedLimit = 30;
        private bool currInKnockback;
        private float currKnockbackTime;
        private Vector2 currKnockbackSpeed;
        private Vector2 KnockbackDecel;
        private System.Action<bool> MoveByTimeCallback;
        private System.Action KnockbackCallback;

        private StateMachineCmp stateComponent;
        private ModelSpineCmp spine;
        private bool spineComponetActive;
        private Rigidbody2D rigidbody;

        protected override void Awake()
        {
            base.Awake();
            rigidbody = GetComponent<Rigidbody2D>();
            stateComponent = GetComponent<StateMachineCmp>();
            spine = GetComponent<ModelSpineCmp>();
            // Whether a spine component exists is checked once here, so Move and Jump path
            // following only test a bool.
            spineComponetActive = spine != null;
        }

        /// <summary>
        /// The movement methods read currModel.Value directly; only CanMove checks for null.
        /// </summary>
        public void Init(Unit2 unit)
        {
            currModel = unit.FindComponent<Speed2>();
        }

        public bool CanMove()
        {
            // Movement is refused when the unit data reports IsActive, when there is no speed
            // model, or when the unit has NoMoveInput or Stun status.
            if (controller.Data.IsActive)
                return false;
            if (currModel == null)
                return false;

            if (controller.Data.HasStatus(UnitState2.NoMoveInput))
                return false;
            if (controller.Data.HasStatus(UnitState2.Stun))
                return false;
            return true;
        }

        public void StopMove()
        {
            // Only a move in progress is stopped, and its pending callback receives false to mark
            // it as interrupted.
            if (CurrMoveType != MoveState.None)
                StopMove(false);
        }

        public void MoveByTime(Vector2 dir, float Duration, bool Stand, System.Action<bool> callback)
        {
            MoveDirection = dir;
            CurrMoveSpeed = currModel.Value;
            MoveSpeedMul = 1;
            CurrMoveDuration = Duration;
            CurrMoveType = MoveState.UniformDuration;
            // When Stand is true the callback argument is not kept. MoveFinish takes its place and
            // sends a stand event when the move ends, whether it finished or was cut short.
            if (Stand)
                MoveByTimeCallback = MoveFinish;
            else
                MoveByTimeCallback = callback;
        }

        public Promises.Promise2<bool> MoveByTime(Vector2 dir, float Duration)
        {
            Promises.Promise2<bool> promise = new Promises.Promise2<bool>();
            MoveDirection = dir;
            CurrMoveSpeed = currModel.Value;
            MoveSpeedMul = 1;
            CurrMoveDuration = Duration;
            CurrMoveType = MoveState.UniformDuration;
            // The promise resolves true when the timer runs out and false when the move is stopped
            // or refused.
            MoveByTimeCallback = (b) => promise.Resolve(b);
            return promise;
        }

        private void Update()
        {
            switch (CurrMoveType)
            {
                case MoveState.UniformDuration:
                    // The state machine can refuse the move event on any frame, and a refusal ends
                    // the move with false before the timer runs out.
                    if (!stateComponent.HandleMovementEvent(StateEvent2.Move, new MoveEventData(currMoveDir, CurrMoveSpeed, false)))
                    {
                        StopMove(false);
                        break;
                    }
                    // Duration is counted in scaled frame time, so 0.5 at 60 fps ends after about
                    // 30 frames.
                    CurrMoveDuration -= Time.deltaTime;
                    if (CurrMoveDuration <= 0)
                        StopMove(true);
                    break;
                case MoveState.Startup:
                    // Speed rises by Acceleration per second. Once it reaches the model's value it
                    // is clamped there and the state becomes Uniform.
                    CurrMoveSpeed = CurrMoveSpeed + Acceleration * Time.deltaTime;
                    if (CurrMoveSpeed >= currModel.Value)
                    {
                        CurrMoveType = MoveState.Uniform;
                        CurrMoveSpeed = currModel.Value;
                    }
                    break;
                // None and Uniform land here. A uniform move goes on until something stops it or
                // replaces it, because FixedUpdate keeps applying CurrMoveSpeed.
                default:
                    break;
            }
        }

        private void StopMove(bool callback)
        {
            CurrMoveSpeed = 0;
            CurrMoveType = MoveState.None;
            if (MoveByTimeCallback != null)
            {
                // The field is cleared before the call, so a callback that starts a new timed move
                // keeps its new callback instead of having it erased.
                var callback2 = MoveByTimeCallback;
                MoveByTimeCallback = null;
                callback2(callback);
            }
        }

        private void MoveFinish(bool completed)
        {
            // The completed flag is ignored, and the unit returns to standing either way.
            stateComponent.HandleStandEvent(PlayAnimData.Default);
        }

        /// <summary>
        /// 以默认速度移动
        /// </summary>
        /// <param name="dir">移动方向</param>
        public void Move(Vector2 dir, float CurrMoveSpeed = -1, bool Startup = false, float MoveSpeedMul = 1)
        {
            // The CurrMoveSpeed parameter hides the field. The parameter is the requested speed,
            // where -1 means the model's current speed, and this.CurrMoveSpeed is what FixedUpdate
            // applies.
            this.MoveSpeedMul = MoveSpeedMul;
            MoveDirection = dir;
            if (CurrMoveSpeed == -1)
                CurrMoveSpeed = currModel.Value;
            if (Startup)
            {
                // Start-up only begins from standstill; a unit already moving goes straight to the
                // requested speed.
                if (CurrMoveType == MoveState.None)
                {
                    CurrMoveType = MoveState.Startup;
                    // Non-heroes start at half speed and reach full speed in 0.5 s: a target of 6
                    // starts at 3 with Acceleration (6-3)/0.5 = 6 per second. Heroes keep whatever
                    // Acceleration was last set.
                    this.CurrMoveSpeed = CurrMoveSpeed * 0.5f;
                    if (Controller.Data.Kind != UnitKind2.Hero)
                        Acceleration = (CurrMoveSpeed - this.CurrMoveSpeed) / 0.5f;
                }
                else
                    this.CurrMoveSpeed = CurrMoveSpeed;
            }
            else
            {
                if (CurrMoveType == MoveState.None)
                    CurrMoveType = MoveState.Uniform;
                this.CurrMoveSpeed = CurrMoveSpeed;
            }

            // For heroes the raw length of dir, before normalizing, scales speed. Below
            // GameController.speedRadius the factor runs linearly from speedAdjust at length 0 up
            // to 1 at the radius, and a near-zero length gives speed 0. This replaces any start-up
            // half speed set above.
            if (Controller.Data.Kind == UnitKind2.Hero)
            {
                var magnitude = dir.magnitude;
                if (magnitude < GameController.speedRadius)
                {
                    var p = magnitude / GameController.speedRadius;
                    this.CurrMoveSpeed = CurrMoveSpeed * (GameController.speedAdjust + p * (1 - GameController.speedAdjust));
                    if (magnitude <= 0.000001f)
                        this.CurrMoveSpeed = 0;
                }
                else
                    this.CurrMoveSpeed = CurrMoveSpeed;
                if (spineComponetActive)
                    spine.Move(currMoveDir);
            }
        }

        private void FixedUpdate()
        {
            // Velocity is rebuilt every physics step, so any other write to rigidbody.velocity is
            // overwritten; walking and knockback simply add.
            var speed = Vector2.zero;
            if (CurrMoveSpeed > 0)
            {
                if (MoveSpeedMul != 0)
                    speed += MoveDirection * CurrMoveSpeed * MoveSpeedMul;
            }
            if (currInKnockback)
            {
                // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed time step.
                float deltaTime = Time.deltaTime;
                currKnockbackTime -= deltaTime;
                // The deceleration points along the knockback with size Gravity, so velocity
                // reaches zero just as the timer does: 10 units/s lasts 0.2 s.
                currKnockbackSpeed -= KnockbackDecel * deltaTime;
                speed += currKnockbackSpeed;
                if (currKnockbackTime <= 0)
                {
                    currKnockbackTime = 0;
                    currInKnockback = false;
                    currKnockbackSpeed = Vector2.zero;
                    // This callback runs only when a knockback ends by itself; StopKnockback does
                    // not call it.
                    if (KnockbackCallback != null)
                        KnockbackCallback();
                }
            }
            rigidbody.velocity = speed;
        }

        public void MoveToPosition(Vector2 targetPos, bool Stand, System.Action<bool> callback)
        {
            // Zero speed fails at once with false, and within 0.1 units the unit snaps to the
            // target and succeeds at once.
            if (currModel.Value == 0)
            {
                StopMove();
                if (callback != null)
                    callback(false);
                return;
            }
            var dir = targetPos - (Vector2)transform.position;
            var distance = dir.magnitude;
            if (distance <= 0.1f)
            {
                StopMove();
                transform.position = targetPos;
                if (callback != null)
                    callback(true);
            }
            else
            {
                CurrMoveSpeed = currModel.Value;
                // Distance becomes a duration: 3 units at speed 6 gives a 0.5 s timed move.
                var _Duration = distance / CurrMoveSpeed;
                MoveByTime(dir, _Duration, Stand, callback);
            }
        }

        /// <summary>
        /// Same as MoveToPosition except it skips StopMove, so speed is not zeroed between path
        /// legs and no pending callback is fired with false.
        /// </summary>
        private void MoveToPositionNotStop(Vector2 targetPos, bool Stand, System.Action<bool> callback)
        {
            if (currModel.Value == 0)
            {
                if (callback != null)
                    callback(false);
                return;
            }
            var dir = targetPos - (Vector2)transform.position;
            var distance = dir.magnitude;
            if (distance <= 0.1f)
            {
                transform.position = targetPos;
                if (callback != null)
                    callback(true);
            }
            else
            {
                CurrMoveSpeed = currModel.Value;
                var _Duration = distance / CurrMoveSpeed;
                MoveByTime(dir, _Duration, Stand, callback);
            }
        }

        public void Knockback(Vector2 dir, float forceDistance, bool combine = true)
        {
            if (controller.Data.HasStatus(UnitState2.KnockBackImmune))
                return;
            //AntiKnockBack
            if (controller.Data.Kind == UnitKind2.Creep)
            {
                CreepDataHolder creep = controller.Data.FindComponent<CreepDataHolder>();
                forceDistance -= creep.Creep.AntiKnockBack;
            }
            if (forceDistance > 0)
            {
                // A desired distance d becomes a launch speed of sqrt(2*d*Gravity): 1 unit gives
                // 10 units/s, which stops after 0.2 s. Creeps first subtract their AntiKnockBack,
                // and zero or less means no knockback.
                var speed = Mathf.Sqrt(2 * forceDistance / Gravity) * Gravity * dir;
                if (combine)
                    AddKnockback(speed);
                else
                    ForceKnockback(speed);
            }
        }

        public void ForceKnockback(Vector2 KnockbackSpeed)
        {
            currInKnockback = true;
            // The speed is clamped before the time and deceleration are derived from it, so all
            // three stay consistent.
            currKnockbackSpeed = Vector2.ClampMagnitude(KnockbackSpeed, KnockbackSpeedLimit);
            KnockbackDecel = currKnockbackSpeed.normalized * Gravity;
            currKnockbackTime = currKnockbackSpeed.magnitude / Gravity;
        }

        public void AddKnockback(Vector2 KnockbackSpeed)
        {
            currInKnockback = true;
            // The merged knockback takes the larger of the two speeds and the direction of their
            // sum: current (10,0) plus new (0,10) becomes about (7.07,7.07), still at speed 10.
            var speed = Mathf.Min(Mathf.Max(currKnockbackSpeed.magnitude, KnockbackSpeed.magnitude), KnockbackSpeedLimit);
            var dir = (currKnockbackSpeed + KnockbackSpeed).normalized;
            currKnockbackSpeed = dir * speed;
            KnockbackDecel = currKnockbackSpeed.normalized * Gravity;
            currKnockbackTime = currKnockbackSpeed.magnitude / Gravity;
        }

        public void StopKnockback()
        {
            // Ends the knockback at once; currKnockbackTime stays as it is but is ignored while
            // the flag is off.
            currInKnockback = false;
            currKnockbackSpeed = Vector2.zero;
        }

        public void Dash(float moveSpeed, float duration, System.Action<bool> OnDashEnd)
        {
            // The dash goes to the state machine as an AutoMove event that carries the speed,
            // duration and end callback.
            stateComponent.HandleMovementEvent(StateEvent2.AutoMove, new CastEventData(moveSpeed, duration, OnDashEnd));
        }

        public void AutoMoveByPath(Vector2[] trackPath, System.Action<bool> callback = null)
        {
            // An empty path completes at once with true.
            if (trackPath.Length == 0)
            {
                if (callback != null)
                    callback(true);
                return;
            }
            AutoMoveTarckPath(trackPath, 0, callback);
        }


        ///test:寻路路径
        private void AutoMoveTarckPath(Vector2[] trackPath, int index, System.Action<bool> callback)
        {
            switch (Walk)
            {
                case MoveMode.Walk:
                    // Each leg starts the next one from its completion callback, so points are
                    // visited one at a time. A failed leg still moves on to the next point, and at
                    // the last point a stand event is sent and true is reported whatever the
                    // outcome.
                    MoveToPositionNotStop(trackPath[index], false, (b) =>
                    {

                        if (b)
                        {
                            if (index == trackPath.Length - 1)
                            {
                                stateComponent.HandleStandEvent(PlayAnimData.Default);
                                if (callback != null)
                                    callback(b);
                                return;
                            }
                        }
                        else
                        {
                            if (index == trackPath.Length - 1)
                            {
                                stateComponent.HandleStandEvent(PlayAnimData.Default);
                                if (callback != null)
                                    callback(true);
                                return;
                            }
                        }

                        AutoMoveTarckPath(trackPath, index + 1, callback);

                    });
                    break;
                case MoveMode.Jump:
                    // Jump mode chains legs the same way but sends no stand event. It starts a leg
                    // only when a spine component exists; otherwise nothing moves and the callback
                    // is never called.
                    if (spineComponetActive)
                        MoveToPositionNotStop(trackPath[index], false, (b) =>
                        {

                            if (b)
                            {
                                if (index == trackPath.Length - 1)
                                {
                                    if (callback != null)
                                        callback(b);
                                    return;
                                }
                            }
                            else
                            {
                                if (index == trackPath.Length - 1)
                                {
                                    if (callback != null)
                                        callback(true);
                                    return;
                                }
                            }

                            AutoMoveTarckPath(trackPath, index + 1, callback);
                        });
                    break;
                default:
                    break;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            //test:碰撞墙壁反弹
            if (currInKnockback)
            {
                // Contact normals are summed and normalized into one averaged wall normal.
                var normal = Vector2.zero;
                foreach (var item in collision.contacts)
                {
                    normal = normal + item.normal;
                }
                normal.Normalize();

                //只有当击退的方向指向墙内时会反弹
                if (Vector2.Angle(currKnockbackSpeed, normal) > 90)
                {
                    // ForceKnockback rebuilds the timer and deceleration from the reflected
                    // velocity, so the knockback still stops exactly: (10,0) against the normal
                    // (-1,0) becomes (-10,0) with 0.2 s left.
                    var ReflectSpeed = Vector2.Reflect(currKnockbackSpeed, normal);
                    ForceKnockback(ReflectSpeed);
                }

            }
        }

        public void OnDestroyed(Unit2 unit, bool isSession)
        {
            // Clearing the knockback keeps FixedUpdate from applying any leftover knockback
            // velocity.
            StopKnockback();
        }
    }
}

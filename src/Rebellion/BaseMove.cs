/*
 * Base for the bullet movement components that BulletCmp drives. Run takes the speed from the
 * bullet's data and calls the subclass's Move, whose base sets the running flag and start time
 * used by Stop and GetElapsedTime. OnEnter and OnExit switch the component on and off. The
 * abstract Calc methods let callers predict lifetime, range and speeds.
 */
using UnityEngine;

namespace Rebellion
{
    [System.Serializable]
    public abstract class BaseMove : MonoBehaviour, IBulletEvents
    {
        public bool SetRotationAtStartMove = true;
        protected bool _running;
        protected BulletCmp _bulletCmp;
        protected float _startMoveTime;
        protected float _elapsedTime;

        protected Vector3 _initDirect;
        protected float _initSpeed;

        public abstract Vector3 GetDirect();
        public abstract float GetSpeed();
        public abstract float CalcLifeTime(float speed, float distance);
        public abstract float CalcMoveRange(float speed, float time);
        public abstract float CalcEndSpeed(float speed, float time);
        public abstract float CalcStartSpeed(float speed, float time);





        protected virtual void Awake()
        {
            _bulletCmp = GetComponent<BulletCmp>();
        }

        public virtual void Move(Vector3 direction, float speed)
        {
            _running = true;
            _startMoveTime = Time.time;
        }

        /// <summary>
        /// The direction is normalized here. The speed is the bullet's Data.Speed, scaled by a
        /// BulletSpeedMultiplier2 value when the controller's data has one; speed 5 with value 1.5
        /// moves at 7.5.
        /// </summary>
        public void Run(Vector3 direction)
        {
            var d = _bulletCmp.Controller.Data.FindComponent<BulletSpeedMultiplier2>();
            if(d != null)
            {
                this.Move(direction.normalized, this._bulletCmp.Data.Speed * d.Value);
            }
            else
            {
                this.Move(direction.normalized, this._bulletCmp.Data.Speed);
            }
        }

        public virtual Vector3 GetVelocity()
        {
            return Vector2.zero;
        }

        public virtual bool Reflect(Vector3 normal)
        {
            return false;
        }

        public virtual void OnEnter()
        {
            this.enabled = true;
        }

        public virtual void OnExit()
        {
            this.enabled = false;
        }


        public virtual void Stop()
        {
            this._running = false;
            // Freezes the elapsed time, so GetElapsedTime keeps returning it after the move stops.
            this._elapsedTime = Time.time - _startMoveTime;
        }

        public virtual void OnDead(Unit2 unit, Unit2 killer)
        {
            this.Stop();
        }

        public float GetElapsedTime()
        {
            // While the move is running, the value is recomputed from the clock on each call.
            if (_running)
            {
                _elapsedTime = Time.time - _startMoveTime;
            }
            return _elapsedTime;
        }
    }

}

/*
 * Drives a particle system paired with a shadow sub-emitter. Each frame, the first live particles
 * are copied into the shadow system, lowered to each particle's base and flattened onto one fixed
 * z plane. The shadow system is the first sub-emitter of _shadowSystem when that field is
 * assigned, otherwise of Particles. Callers can widen the x/y velocity into a random range or
 * restore the curves captured in Awake, and the shadow's start lifetime is re-synced each time.
 */
using UnityEngine;

namespace Rebellion
{
    public class AdvancedParticleEffect : ParticleEffect
    {
        [SerializeField]
        private ParticleSystem _shadowSystem;

        private ParticleSystem _myShadowSystem;
        private float _shadowPositionZ;
        private ParticleSystem.MinMaxCurve _originXCurve;
        private ParticleSystem.MinMaxCurve _originYCurve;

        protected override void Awake()
        {
            base.Awake();
            if (_shadowSystem)
            {
                _myShadowSystem = this._shadowSystem.subEmitters.GetSubEmitterSystem(0);
            }
            else
            {
                _myShadowSystem = Particles.subEmitters.GetSubEmitterSystem(0);
            }

            var size = MapSystem.Instance2.MapCollider;
            // The shadow plane sits half a start size beyond the collider's minimum-z face. For
            // example, center.z 0, size.z 10 and startSize 1 give -5.5.
            _shadowPositionZ = size.center.z - size.size.z / 2f - Particles.main.startSize.constant / 2f;

            var _velocity = Particles.velocityOverLifetime;
            this._originXCurve = _velocity.x;
            // These curves are kept so ApplyDefaultVelocity can restore them after ApplyVelocity
            // has replaced them.
            this._originYCurve = _velocity.y;

            var collision = Particles.collision;
            // Clears the pickup layer bit from the collision mask, so particles pass through
            // pickups.
            collision.collidesWith &= ~(1 << GameLayers.PickupLayer);
        }

        /// <summary>
        /// Fixed buffers of 30 mean at most 30 particles get a shadow each frame.
        /// </summary>
        private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[30];
        private ParticleSystem.Particle[] shadowParticles = new ParticleSystem.Particle[30];

        protected virtual void Update()
        {
            // Nothing is mirrored when the system is missing, or when it has died while the effect
            // is still flagged as playing.
            if (!Particles || (!Particles.IsAlive() && isPlaying))
            {
                return;
            }
            Particles.GetParticles(this.particles);
            _myShadowSystem.GetParticles(this.shadowParticles);
            // The copy count is the smallest of the buffer size and both live counts. With 40 main
            // particles and 12 shadow particles, only 12 are copied.
            int min = Mathf.Min(this.particles.Length, Particles.particleCount, _myShadowSystem.particleCount);
            for (int i = 0; i < min; i++)
            {
                Vector3 shadowPos = this.particles[i].position;
                // Lowering the position by half the particle's current height puts the shadow at
                // the particle's base.
                shadowPos.y -= 0.5f * this.particles[i].GetCurrentSize3D(Particles).y;
                shadowPos.z = _shadowPositionZ;
                this.shadowParticles[i].position = shadowPos;
                // Copying the remaining lifetime makes each shadow expire together with the
                // particle it follows.
                this.shadowParticles[i].remainingLifetime = this.particles[i].remainingLifetime;
            }
            _myShadowSystem.SetParticles(this.shadowParticles, min);
        }

        public virtual void ApplyVelocity(Vector2 velocity, float randomRadius)
        {
            if (!_myShadowSystem)
            {
                Debug.LogError("No shadow subemitter " + gameObject.name);
            }

            var _velocity = Particles.velocityOverLifetime;
            // For a velocity of (2,1) and a radius of 0.5, x ranges over 1.5–2.5 and y over
            // 0.5–1.5.
            float minX = velocity.x - randomRadius;
            float maxX = velocity.x + randomRadius;
            float minY = velocity.y - randomRadius;
            float maxY = velocity.y + randomRadius;
            var curveX = _velocity.x;
            var curveY = _velocity.y;
            // Only constantMin and constantMax are written, and they drive the value only when the
            // curve is in two-constants mode.
            curveX.constantMin = minX;
            curveX.constantMax = maxX;
            curveY.constantMin = minY;
            curveY.constantMax = maxY;
            // MinMaxCurve is a struct, so the edited copies must be assigned back to the module to
            // take effect.
            _velocity.x = curveX;
            _velocity.y = curveY;
            _velocity.enabled = true;

            var shadowMain = _myShadowSystem.main;
            // The shadow gets the main system's start lifetime, so both systems keep matching
            // lifetimes after a velocity change.
            shadowMain.startLifetime = Particles.main.startLifetime;
        }

        public virtual void ApplyDefaultVelocity()
        {
            if (!_myShadowSystem)
            {
                Debug.LogError("No shadow subemitter " + gameObject.name);
            }
            var _velocity = Particles.velocityOverLifetime;
            _velocity.x = this._originXCurve;
            _velocity.y = this._originYCurve;
            _velocity.enabled = true;

            var shadowMain = _myShadowSystem.main;
            shadowMain.startLifetime = Particles.main.startLifetime;
        }

        public virtual void SetMaxParticles(int maxParticles)
        {
            var main = Particles.main;
            // Both systems get the same cap, so the shadow can hold one particle per main
            // particle.
            main.maxParticles = maxParticles;
            var shadowMain = _myShadowSystem.main;
            shadowMain.maxParticles = maxParticles;
        }

        public int GetCurrentParticleCount()
        {
            return Particles.particleCount;
        }

        public void Emit(int count)
        {
            Particles.Emit(count);
        }
    }
}

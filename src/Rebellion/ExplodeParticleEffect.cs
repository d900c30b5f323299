/*
 * Drives an explosion particle system together with a shadow system. The shadow system is
 * sub-emitter 0 of the assigned _shadowParticle, or of this object's own system if none is
 * assigned. Each Update copies the live main particles into the shadow, moved down by half their
 * height and pinned to a Z just past the map collider's low-Z face. The StartWithData overloads
 * set the particle caps and the main velocity range, then play. When the main system stops, Died
 * fires once and the object is despawned if DiscardAfterDead is set.
 */
using System;
using UnityEngine;
namespace Rebellion
{
    public class ExplodeParticleEffect : MonoBehaviour
    {
        public event Action Died;
        public bool DiscardAfterDead = true;
        /// <summary>
        /// These buffers are reused every frame and are only reallocated when the max particle count grows.
        /// </summary>
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[60];
        ParticleSystem.Particle[] particlesShadow = new ParticleSystem.Particle[60];

        ParticleSystem PS_Main;
        ParticleSystem PS_Shadow;

        [SerializeField] private ParticleSystem _shadowParticle;
        private float zToStopParticle;
        void Awake()
        {
            PS_Main = GetComponent<ParticleSystem>();

            if (_shadowParticle)
            {
                PS_Shadow = _shadowParticle.subEmitters.GetSubEmitterSystem(0);
                return;
            }
            PS_Shadow = PS_Main.subEmitters.GetSubEmitterSystem(0);
        }

        private void Start()
        {
            BoxCollider mapCollider = MapSystem.Instance2.MapCollider;
            // This is the collider's low-Z face minus half the start size. Example: center z 0,
            // size z 10 and start size 1 give 0 - 5 - 0.5 = -5.5. Only startSize.constant is read.
            zToStopParticle = mapCollider.center.z - mapCollider.size.z * 0.5f - PS_Main.main.startSize.constant * 0.5f;
        }

        void Update()
        {
            // Does nothing once the main system has been destroyed.
            if (!PS_Main)
            {
                return;
            }

            // While the object stays alive, this stop path runs again every frame, but Died is
            // cleared after its first call.
            if (!PS_Main.IsAlive())
            {
                OnParticleSystemStop();
                return;
            }

            // Both buffers share one size, large enough for either system.
            int maxCount = Math.Max(PS_Main.main.maxParticles, PS_Shadow.main.maxParticles);
            if (particles.Length < maxCount)
            {
                particles = new ParticleSystem.Particle[maxCount];
                particlesShadow = new ParticleSystem.Particle[maxCount];
            }
            PS_Main.GetParticles(particles);
            PS_Shadow.GetParticles(particlesShadow);
            int particleCount = PS_Main.particleCount;
            for (int i = 0; i < particleCount; i++)
            {
                Vector3 pos = particles[i].position;
                // The shadow sits half the particle's current height below the particle's centre
                // and copies its remaining lifetime, so both end at the same moment.
                pos.y -= 0.5f * particles[i].GetCurrentSize3D(PS_Main).y;
                pos.z = zToStopParticle;
                particlesShadow[i].position = pos;
                particlesShadow[i].remainingLifetime = particles[i].remainingLifetime;
            }
            // Only as many entries as the shadow system now holds are written back.
            PS_Shadow.SetParticles(particlesShadow, PS_Shadow.particleCount);
        }

        void OnParticleSystemStop()
        {
            // Subscribers are dropped after one call, so the event fires once per run.
            if (Died != null)
            {
                Died();
                Died = null;
            }
            if (DiscardAfterDead)
            {
                TrashMan.despawn(gameObject);
            }
        }

        /// <summary>
        /// Sets the same cap on both systems and copies the main start lifetime to the shadow so
        /// paired particles end together, then plays.
        /// </summary>
        public void StartWithData(int maxParticleCount)
        {
            ParticleSystem.MainModule mainModule_Main = PS_Main.main;
            mainModule_Main.maxParticles = maxParticleCount;
            ParticleSystem.MainModule mainModule_Shadow = PS_Shadow.main;
            mainModule_Shadow.maxParticles = maxParticleCount;
            mainModule_Shadow.startLifetime = mainModule_Main.startLifetime;
            PS_Main.Play();
        }
        public void StartWithData(Vector2 velocity = default(Vector2), float angle = 0)
        {
            ParticleSystem.MainModule mainModule_Main = PS_Main.main;
            // Turns the velocity by ±angle degrees about Z; the three vectors give the x and y
            // bounds. Example: velocity (1, 0) and angle 90 give (0, -1) and (0, 1), so MinMax
            // gets x values 1, 0, 0 and y values 0, -1, 1.
            Vector2 velocity2 = Quaternion.Euler(0, 0, -angle) * velocity;
            Vector2 velocity3 = Quaternion.Euler(0, 0, +angle) * velocity;
            float min, max;
            global::Utils.GeometryUtils.MinMax(out min, out max, new float[] { velocity.x, velocity2.x, velocity3.x });
            float yMin, yMax;
            global::Utils.GeometryUtils.MinMax(out yMin, out yMax, new float[] { velocity.y, velocity2.y, velocity3.y });
            ParticleSystem.VelocityOverLifetimeModule velocityMod_Main = PS_Main.velocityOverLifetime;
            // MinMaxCurve is a struct, so the edited copies must be assigned back to the module
            // before the change takes effect.
            var xCurve = velocityMod_Main.x;
            var yCurve = velocityMod_Main.y;
            xCurve.constantMin = min;
            xCurve.constantMax = max;
            yCurve.constantMin = yMin;
            yCurve.constantMax = yMax;
            velocityMod_Main.x = xCurve;
            velocityMod_Main.y = yCurve;
            velocityMod_Main.enabled = true;
            ParticleSystem.MainModule mainModule_Shadow = PS_Shadow.main;
            mainModule_Shadow.startLifetime = mainModule_Main.startLifetime;
            PS_Main.Play();
        }
        /// <summary>
        /// Combines the other two overloads: a cap on both systems plus the velocity range.
        /// </summary>
        public void StartWithData(int maxParticleCount, Vector2 velocity = default(Vector2), float angle = 0)
        {
            ParticleSystem.MainModule mainModule_Main = PS_Main.main;
            mainModule_Main.maxParticles = maxParticleCount;
            Vector2 velocity2 = Quaternion.Euler(0, 0, -angle) * velocity;
            Vector2 velocity3 = Quaternion.Euler(0, 0, +angle) * velocity;
            float min, max;
            global::Utils.GeometryUtils.MinMax(out min, out max, new float[] { velocity.x, velocity2.x, velocity3.x });
            float yMin, yMax;
            global::Utils.GeometryUtils.MinMax(out yMin, out yMax, new float[] { velocity.y, velocity2.y, velocity3.y });
            ParticleSystem.VelocityOverLifetimeModule velocityMod_Main = PS_Main.velocityOverLifetime;
            var xCurve = velocityMod_Main.x;
            var yCurve = velocityMod_Main.y;
            xCurve.constantMin = min;
            xCurve.constantMax = max;
            yCurve.constantMin = yMin;
            yCurve.constantMax = yMax;
            velocityMod_Main.x = xCurve;
            velocityMod_Main.y = yCurve;
            velocityMod_Main.enabled = true;
            ParticleSystem.MainModule mainModule_Shadow = PS_Shadow.main;
            mainModule_Shadow.maxParticles = maxParticleCount;
            mainModule_Shadow.startLifetime = mainModule_Main.startLifetime;
            PS_Main.Play();
        }
        public int GetCurrentParticleCount()
        {
            return PS_Main.particleCount;
        }
        /// <summary>
        /// Changes both caps without playing. Update grows its buffers on the next frame if needed.
        /// </summary>
        public void SetMaxParticleCount(int maxParticles)
        {
            ParticleSystem.MainModule mainModule_Main = PS_Main.main;
            mainModule_Main.maxParticles = maxParticles;
            ParticleSystem.MainModule mainModule_Shadow = PS_Shadow.main;
            mainModule_Shadow.maxParticles = maxParticles;
        }
        /// <summary>
        /// Emits on the main system only.
        /// </summary>
        public void Emit(int count)
        {
            PS_Main.Emit(count);
        }
    }
}

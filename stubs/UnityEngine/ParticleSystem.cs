// Stands in for Unity's ParticleSystem: play state, module values and emitted particles are held and age with Time; nothing moves, collides or is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private readonly List<Particle> particles = new List<Particle>();
        private readonly List<float> emitTimes = new List<float>();
        private float playTime;
        private bool playing;

        [SerializeField] internal float duration = 5f;
        internal bool loop = true;
        internal int maxParticles = 1000;
        internal MinMaxCurve startSize = new MinMaxCurve(1f);
        internal MinMaxCurve startLifetime = new MinMaxCurve(5f);
        internal MinMaxCurve startRotation = new MinMaxCurve(0f);
        internal bool emissionEnabled = true;
        internal LayerMask collidesWith = -1;
        internal bool velocityEnabled;
        internal MinMaxCurve velocityX = new MinMaxCurve(0f);
        internal MinMaxCurve velocityY = new MinMaxCurve(0f);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);

        /// <summary>Playing and still within its duration, or looping.</summary>
        public bool isEmitting => playing && emissionEnabled && (loop || Time.time - playTime < duration);

        public int particleCount
        {
            get
            {
                DropExpired();
                return particles.Count;
            }
        }

        public void Play() => Play(true);

        /// <summary>
        /// Play only marks the system as playing and restarts its duration clock. Particles appear
        /// only through Emit, whereas Unity emits at the emission module's rate while playing.
        /// withChildren is not read here, nor in Stop or IsAlive, whereas Unity also plays, stops
        /// or checks the child systems.
        /// </summary>
        public void Play(bool withChildren)
        {
            playing = true;
            playTime = Time.time;
        }

        public void Stop() => playing = false;

        /// <summary>StopEmitting leaves live particles to finish their lifetime; StopEmittingAndClear removes them.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                particles.Clear();
        }

        public bool IsAlive() => IsAlive(true);

        /// <summary>Emitting, or holding particles that have not yet lived out their lifetime.</summary>
        public bool IsAlive(bool withChildren) =>
            (playing && (loop || Time.time - playTime < duration + startLifetime.constant)) || particleCount > 0;

        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                // Each particle takes the upper constant of the lifetime and size settings, the
                // emitter's own position and plain white. Unity instead draws these from the main
                // module's curves and shape.
                particles.Add(new Particle
                {
                    position = transform.position,
                    startLifetime = startLifetime.constant,
                    remainingLifetime = startLifetime.constant,
                    startSize = startSize.constant,
                    startColor = new Color32(255, 255, 255, 255),
                });
                emitTimes.Add(Time.time);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            DropExpired();
            int count = Mathf.Min(particles.Length, this.particles.Count);
            for (int i = 0; i < count; i++)
            {
                Particle particle = this.particles[i];
                particle.remainingLifetime = particle.startLifetime - (Time.time - emitTimes[i]);
                particles[i] = particle;
            }
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles.Clear();
            emitTimes.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                this.particles.Add(particles[i]);
                emitTimes.Add(Time.time - (particles[i].startLifetime - particles[i].remainingLifetime));
            }
        }

        /// <summary>No particle ever meets a trigger.</summary>
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            return 0;
        }

        /// <summary>
        /// The list is ignored, whereas Unity writes the changed trigger particles back into the
        /// system.
        /// </summary>
        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
        }

        /// <summary>No particle ever collides.</summary>
        public int GetSafeCollisionEventSize() => 0;

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }

        private void DropExpired()
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                if (Time.time - emitTimes[i] >= particles[i].startLifetime)
                {
                    particles.RemoveAt(i);
                    emitTimes.RemoveAt(i);
                }
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }

            public Vector3 GetCurrentSize3D(ParticleSystem system) => new Vector3(startSize, startSize, startSize);
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                constantMin = constantMax = constant;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set => constantMin = constantMax = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;

            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxCurve startRotation { get => system.startRotation; set => system.startRotation = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) => this.system = system;

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem system) => this.system = system;

            public LayerMask collidesWith { get => system.collidesWith; set => system.collidesWith = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) => this.system = system;

            public bool enabled { get => system.velocityEnabled; set => system.velocityEnabled = value; }
            public MinMaxCurve x { get => system.velocityX; set => system.velocityX = value; }
            public MinMaxCurve y { get => system.velocityY; set => system.velocityY = value; }
        }

        public struct SubEmittersModule
        {
            private readonly ParticleSystem system;
            internal SubEmittersModule(ParticleSystem system) => this.system = system;

            /// <summary>The index-th particle system below this one in its object's children.</summary>
            public ParticleSystem GetSubEmitterSystem(int index)
            {
                // Unity returns the system placed at this index of the sub-emitters module. This
                // stub instead counts the particle systems in the hierarchy below, skipping this
                // one, so an index past them gives null.
                int found = 0;
                foreach (ParticleSystem child in system.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (child == system)
                        continue;
                    if (found++ == index)
                        return child;
                }
                return null;
            }
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    public enum ParticleSystemTriggerEventType
    {
        Inside,
        Outside,
        Enter,
        Exit,
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
    }
}

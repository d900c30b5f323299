/*
 * Drives a continuous particle bullet whose particle systems emit while it lives, drain ammo
 * through the weapon's ContinuousAmmoMeterCmp, and play a start sound followed by a looping one.
 * Awake wires each ParticleCollisionDetector to OnParticleCollision and takes over expiry from
 * LifeTimeCmp, so expiry stops emission, ammo drain and sound and can destroy the object later.
 * Hits go through ParticleBulletUnitCollisionCmp, and hittedUnits keeps a hit object immune until
 * DamageInterval has passed. InitBullet must run before StartLife for ammo drain and sounds to
 * happen.
 */
using System.Collections.Generic;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion
{
    public sealed class ParticleBulletCmp : BulletCmp
    {
        /// <summary>
        /// When true, LateUpdate aligns every particle system's start rotation with the transform's
        /// right vector each frame.
        /// </summary>
        public bool EnableChangeParticleStartRotation = true;
        /// <summary>
        /// When true, expiry schedules Die after the first system's start lifetime; when false the
        /// object stays alive after expiry.
        /// </summary>
        public bool DiscardAfterDead = true;
        private ParticleSystem[] particleSystems;
        private ParticleBulletUnitCollisionCmp particleBulletUnitCollisionCmp;
        private bool hasParitlceBulletUnitCollisionCmp;
        private BulletExplosionCmp bulletExplosionCmp;
        private bool hasBulletExplosionCmp;
        private DeathComponent selfDie;

        /// <summary>
        /// Seconds an object stays in hittedUnits before it can be hit again; set from Config in
        /// SetUnit.
        /// </summary>
        private float damageInterval = 0;
        public float DamageInterval
        {
            get { return damageInterval; }
            private set { damageInterval = value; }
        }
        ContinuousAmmoMeterCmp cachedContinuousAmmoMeterCmp;
        bool hasContinuousAmmoMeterCmp;
        private UnitController cachedOwner;
        AudioSource fireAudio1;
        AudioSource fireAudio2;
        Coroutine fireCoroutine;
        /// <summary>
        /// Constant-mode curve whose value LateUpdate overwrites and assigns to each system's start
        /// rotation.
        /// </summary>
        ParticleSystem.MinMaxCurve constantRot = new ParticleSystem.MinMaxCurve(0);
        protected override void Awake()
        {
            base.Awake();
            particleSystems = GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in particleSystems)
            {
                var particleDetector=ps.GetComponentInChildren<ParticleCollisionDetector>();
                if (particleDetector)
                {
                    particleDetector.ParticleCollided += OnParticleCollision;
                }
            }

            particleBulletUnitCollisionCmp = GetComponent<ParticleBulletUnitCollisionCmp>();
            hasParitlceBulletUnitCollisionCmp = particleBulletUnitCollisionCmp != null;

            bulletExplosionCmp = GetComponent<BulletExplosionCmp>();
            hasBulletExplosionCmp = bulletExplosionCmp != null;

            LifeTimeCmp lifeTimeCmp = GetComponent<LifeTimeCmp>();
            // Expiry must not kill the object at once: Bullet_OnExpireEvent stops emission and
            // delays Die so particles already in flight can finish.
            lifeTimeCmp.DieOnExpire = false;
            lifeTimeCmp.OnExpire += Bullet_OnExpireEvent;

           
            selfDie = GetComponent<DeathComponent>();
        }

        public override void SetUnit(int id, UnitKind from)
        {
            base.SetUnit(id, from);
            InitLifeTime();
            DamageInterval = Config.LaserDamageInterval;
        }

        /// <summary>
        /// Does not call base.InitBullet. Finds the weapon's WeaponController by instance id to
        /// cache its ammo meter and the owner's controller, whose position the fire sounds use; a
        /// null weapon clears AttachedItem but keeps earlier cached values.
        /// </summary>
        public override void InitBullet(WeaponItem weapon)
        {
            AttachedItem = weapon;
            if (weapon != null)
            {
                var go = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(weapon.InstanceId);
                cachedContinuousAmmoMeterCmp = go.GetComponent<ContinuousAmmoMeterCmp>();
                hasContinuousAmmoMeterCmp = cachedContinuousAmmoMeterCmp != null;
                cachedOwner = weapon.Owner.GetController();

            }

        }

        /// <summary>
        /// Only systems not already emitting are restarted, and the start sound plays only if one
        /// was restarted, so a second call on a running bullet does not replay it; ammo drain
        /// starts either way.
        /// </summary>
        public override void StartLife()
        {
            base.StartLife();
            bool anyStarted = false;
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (!particleSystems[i].isEmitting)
                {
                    particleSystems[i].Play();
                    anyStarted = true;
                }
            }

            if (hasContinuousAmmoMeterCmp)
            {
                cachedContinuousAmmoMeterCmp.StartConsumeAmmo();
            }

            if (anyStarted)
            {
                PlayFireSfx();
            }
        }

        void PlayFireSfx()
        {
            Debug.Log("Begin Fire");
            if (AttachedItem != null)
            {
                fireAudio1 = Singleton<SoundManager>.Instance.PlaySwitchBegin(AttachedItem.Id, cachedOwner.transform.position);
            }

            if (fireCoroutine != null)
            {
                StopCoroutine(fireCoroutine);
            }

            // The start clip's length decides when the loop begins: a 0.8 s clip starts the loop
            // after 0.8 s; with no start sound, or a zero length, the loop starts at once.
            float time = 0;
            if (fireAudio1 != null)
                time = fireAudio1.clip.length;
            if (time > 0)
            {
                fireCoroutine = StartCoroutine(CoPlayFireSfxIter(time));
            }
            else
            {
                if (AttachedItem != null)
                {
                    fireAudio2 = Singleton<SoundManager>.Instance.PlaySwitchLoop(AttachedItem.Id, cachedOwner.transform.position);
                }
            }
        }

        System.Collections.IEnumerator CoPlayFireSfxIter(float iterTime)
        {
            yield return new WaitForSeconds(iterTime);

            if (AttachedItem != null)
            {
                fireAudio2 = Singleton<SoundManager>.Instance.PlaySwitchLoop(AttachedItem.Id, cachedOwner.transform.position);
            }
        }

        /// <summary>
        /// Stops the start sound, cancels a pending loop start, stops the loop and despawns its
        /// GameObject through TrashMan, then plays the end sound at the owner's position.
        /// </summary>
        void EndFireSfx()
        {
            Debug.Log("End fire sfx");
            if (fireAudio1 != null)
            {
                fireAudio1.Stop();
                fireAudio1 = null;
            }

            if (fireCoroutine != null)
            {
                StopCoroutine(fireCoroutine);
            }

            if (fireAudio2 != null)
            {
                fireAudio2.Stop();
                TrashMan.despawn(fireAudio2.gameObject);
                fireAudio2 = null;
            }

            if (AttachedItem != null)
            {
                Singleton<SoundManager>.Instance.PlaySwitchEnd(AttachedItem.Id, cachedOwner.transform.position);
            }
        }

        private void Bullet_OnExpireEvent()
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop();
            }
            if (hasContinuousAmmoMeterCmp)
            {
                cachedContinuousAmmoMeterCmp.EndConsumeAmmo();
            }

            if (DiscardAfterDead)
            {
                // Waits for the first system's constant start lifetime, e.g. 0.5 s, so the last
                // emitted particles can run out before Die; other systems' lifetimes are not
                // considered.
                StartCoroutine(CoDieLater(particleSystems[0].main.startLifetime.constant));
            }

            EndFireSfx();
        }

        System.Collections.IEnumerator CoDieLater(float iterTime)
        {
            yield return new WaitForSeconds(iterTime);

            selfDie.Die(null, null, true);
        }

        private void LateUpdate()
        {
            if (!EnableChangeParticleStartRotation)
            {
                return;
            }
            Vector3 dir = transform.right;
            // Right-vector angle in radians, negated: right = (0, 1) gives atan2(1, 0) = π/2, so
            // start rotation becomes -π/2.
            constantRot.constant = -Mathf.Atan2(dir.y, dir.x);
            for (int i = 0; i < particleSystems.Length; i++)
            {
                var main = particleSystems[i].main;
                main.startRotation = constantRot;
            }

            // Walks backward so RemoveAt skips no entry. With DamageInterval 0.2 and a hit at 1.0
            // s, the entry goes at the first LateUpdate after 1.2 s.
            for (int i = hittedUnits.Count - 1; i > -1; i--)
            {
                if (Time.time - hittedUnits[i].hitTime > DamageInterval)
                {
                    hittedUnits.RemoveAt(i);
                }
            }
        }

        private readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
        public struct RecentHit
        {
            public GameObject hitObject;
            public float hitTime;
        }

        private readonly List<RecentHit> hittedUnits = new List<RecentHit>();

        /// <summary>
        /// Handler for each ParticleCollisionDetector found in Awake. Objects still in hittedUnits
        /// are ignored; event counts come from the first particle system whichever system collided.
        /// </summary>
        void OnParticleCollision(GameObject other)
        {
            if (hittedUnits.FindIndex(0, hittedUnits.Count, e => e.hitObject == other) != -1)
            {
                return;
            }

            // A count below one means no collision event data exists, so nothing is processed.
            int numCollisionEvents = particleSystems[0].GetSafeCollisionEventSize();

            if (numCollisionEvents < 1)
            {
                return;
            }
            if (other.CompareTag(Tags.UnitTag) && hasParitlceBulletUnitCollisionCmp)
            {
                var result = particleBulletUnitCollisionCmp.Process(other.GetComponent<Collider2D>());
                // Process has already applied damage. The hit is recorded, and explosions are
                // spawned only when a BulletExplosionCmp is present.
                if (result == HitResult.Hitted)
                {
                    hittedUnits.Add(new RecentHit() { hitObject = other, hitTime = Time.time });
                    numCollisionEvents = hasBulletExplosionCmp ? particleSystems[0].GetCollisionEvents(other, collisionEvents) : 0;
                    for (int i = 0; i < numCollisionEvents; i++)
                    {
                        ParticleCollisionEvent collisionEvent = collisionEvents[i];
                        bulletExplosionCmp.HitObject(collisionEvent.intersection);
                    }
                }
            }
        }
    }
}

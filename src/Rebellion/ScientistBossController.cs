/*
 * Drives a boss with a single body organ through three phases of repeated abilities, camera
 * effects on wake and death, and a conditional weapon drop. Awake registers the body and fetches
 * the health component. Wakeup marks the boss awake once the body's wake-up finishes, and only
 * then does Update begin pulling ability ids from a queue refilled per phase and running them one
 * at a time. SetPhase and Update share isChangingPhase, currentAbility and abilityQueue, and a
 * phase change clears the latter two so the next ability comes from the new phase. HandleDeath
 * stops the organs and pans the camera before handing follow control back.
 */
using Promises;
using System.Collections.Generic;
using DG.Tweening;
using Rebellion;
using UnityEngine;
using Utils;

namespace Rebellion
{
    [RequireComponent(typeof(HealthCmp))]
    public class ScientistBossController : BossController
    {
        [HideInInspector]
        public HealthCmp Health;
        bool isWakingUp;
        /// <summary>
        /// Each phase array is shuffled in place on every refill; with one element, the shuffle
        /// leaves the order unchanged.
        /// </summary>
        int[] phase0Abilities = new int[1] { 0 };
        int[] phase1Abilities = new int[1] { 0 };
        int[] phase2Abilities = new int[1] { 0 };
        ScientistBodyController body;

        Queue<int> abilityQueue = new Queue<int>();
        IPromise2 currentAbility;

        public Rect MoveSpace;
        public Vector2 position1, position2, position3, position4, position5;

        bool isChangingPhase;
        public int phase;

        /// <summary>
        /// Reads Health, which Awake assigns, so this is only valid after Awake.
        /// </summary>
        public override Health2 Stats { get => Health.UnitData; }
        public bool IsWakingUp { get => isWakingUp; }

        public override Vector3 OriginPosition() { return Organs[0].transform.position; }
        public override IPromise2 Wakeup()
        {
            Promise p = new Promise();

            CameraController.Instance.Shake(0.2f, 0f, 30f, 2f, CameraController.ShakeType.Displace);
            body = Organs[0] as ScientistBodyController;
            // IsAwake stays false until the body's wake-up promise completes, which keeps Update
            // idle during the animation.
            body.Wakeup().Done(() => { IsAwake = true; p.Resolve(); });

            // The Undead state is set immediately, before the wake-up animation ends.
            Unit.Controller.SetState(UnitState2.Undead);
            return p;
        }
        protected override void Awake()
        {
            base.Awake();
            // The boss always has exactly one organ, the body, and the rest of the class reads it
            // as Organs[0].
            Organs = new AbstractBossOrganController[1];
            Organs[0] = GetComponentInChildren<ScientistBodyController>();
            AbilityGroups = new int[3][]
            {
                new int[] { 0 },
                new int[] { 1 },
                new int[] { 2 },
            };

            AbilityCooldown = 0;
            WakeupDelay = 0;
            Health = GetComponent<HealthCmp>();
        }
        void RefillQueue(Queue<int> q)
        {
            // Any phase other than 0, 1 or 2 adds nothing, so Update finds the queue still empty
            // and starts no ability.
            if (phase == 0)
            {
                RandomHelper.Shuffle(phase0Abilities);
                for (int i = 0; i < phase0Abilities.Length; i++) q.Enqueue(phase0Abilities[i]);
            }
            else if (phase == 1)
            {
                RandomHelper.Shuffle(phase1Abilities);
                for (int i = 0; i < phase1Abilities.Length; i++) q.Enqueue(phase1Abilities[i]);
            }
            else if (phase == 2)
            {
                RandomHelper.Shuffle(phase2Abilities);
                for (int i = 0; i < phase2Abilities.Length; i++) q.Enqueue(phase2Abilities[i]);
            }

        }
        void Update()
        {
            if (Dead || !IsAwake) return;

            // A new ability starts only when the body's unit is inactive, no phase change is
            // running, and the previous ability has finished.
            if (!OrganList[0].Unit.Controller.Data.IsActive && !isChangingPhase && currentAbility == null)
            {
                if (abilityQueue.Count == 0) RefillQueue(abilityQueue);
                if (abilityQueue.Count > 0)
                {
                    int nextAbilityId = abilityQueue.Dequeue();
                    currentAbility = OrganList[0].UseAbility(nextAbilityId);
                    // The Done callback clears currentAbility so the next Update can pick another
                    // ability.
                    currentAbility.Done(() =>
                    {
                        currentAbility = null;
                    });
                }
            }
        }
        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawSphere(position1, .1f);
            Gizmos.DrawSphere(position2, .1f);
            Gizmos.DrawSphere(position3, .1f);
            Gizmos.DrawSphere(position4, .1f);
            Gizmos.DrawSphere(position5, .1f);
        }
        /// <summary>
        /// Only the object's position is added to the rectangle; the rotation and scale that the
        /// gizmo matrix applies are not.
        /// </summary>
        public Rect GetMoveSpaceInWorld()
        {
            Rect r = MoveSpace;
            r.position += (Vector2)transform.position;
            return r;
        }

        protected override void HandleDeath(Unit2 unit)
        {
            base.HandleDeath(unit);

            foreach (AbstractBossOrganController organ in Organs) organ.Die2.Die(null, null, true);

            var cameraController = CameraController.Instance;
            var originalLookTrans = cameraController.FollowTarget;
            cameraController.FollowTarget = null;
            // The camera pans to the body over 1 s, then after 1 more second the previous follow
            // target is restored, if there was one.
            cameraController.MoveToLookAt(OriginPosition(), 1f).Done(() =>
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () =>
                {
                    if (originalLookTrans != null)
                        cameraController.FollowTarget = originalLookTrans;
                }));
            });

            body.Idle(true);
            // Stops tweens and coroutines on the organs only; the camera-restore coroutine runs on
            // this object and is not stopped.
            foreach (AbstractBossOrganController organ in Organs)
            {
                organ.transform.DOKill();
                organ.StopAllCoroutines();
            }
        }


        public void SetPhase(int value)
        {
            if (value != phase)
            {
                // Only a step of exactly one phase forward is handled; any other value is ignored.
                if (value == phase + 1)
                {
                    isChangingPhase = true;
                    ScientistBodyController scientistBody = (ScientistBodyController)Organs[0];
                    scientistBody.Invincible(true);
                    scientistBody.Stop();
                    currentAbility = null;
                    // Dropping the queued ids makes the next refill use the new phase's ability
                    // list.
                    abilityQueue.Clear();

                    phase = value;
                    // Phases 0 and 1 keep the Undead state; entering phase 2 clears it.
                    if (phase != 2)
                    {
                        Unit.Controller.SetState(UnitState2.Undead);
                    }
                    else Unit.Controller.ResetState(UnitState2.Undead);

                    // isChangingPhase is cleared when the transition animation ends, while
                    // invincibility is removed separately by DelayCo after 4 s.
                    scientistBody.PlayWudi(() => { isChangingPhase = false; });
                    StartCoroutine(DelayCo(scientistBody));
                }
            }
        }

        IEnumerator<object> DelayCo(ScientistBodyController scientistBody)
        {
            yield return new WaitForSeconds(4f);
            scientistBody.Invincible(false);
        }

        protected override bool TryHandleDrop(Vector2 pos, Vector3 dir)
        {
            // The item is dropped only if the choice pool reports that id as unlocked; returning
            // false means no item was dropped here.
            int[] unlocked = Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10096 });
            if (unlocked.Length != 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10096, 1, 3, pos, dir);
                return true;
            }
            return false;
        }
    }
}

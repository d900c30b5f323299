/*
 * Drives a single-organ slime boss: Awake wires the SlimeBodyController as organ 0, Wakeup wakes
 * it, and Update then feeds it ability indices one at a time. Indices come from a queue refilled
 * with the current phase's set in shuffled order, and a new one starts only when the organ is
 * inactive, no phase change is running and the previous ability's promise has resolved. SetPhase
 * advances strictly one phase at a time, clearing the queue and making the body invincible for a
 * while. On death the camera pans to the body before returning to its old target, and a weapon
 * drop is attempted.
 */
using System.Collections;
using System.Collections.Generic;
using Promises;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// 史莱姆Boss
    /// </summary>
    [RequireComponent(typeof(HealthCmp))]
    public class SlimeController : BossController
    {
        /// <summary>
        /// 活动范围
        /// </summary>
        public Rect MoveSpace;

        public Vector2 position1;

        public Vector2 position2;

        public Vector2 position3;

        public Vector2 position4;

        public Vector2 position5;

        public Vector2[] path1;

        /// <summary>
        /// Ability indices for phases 0 to 3; each array is shuffled in place on every refill.
        /// </summary>
        private int[] phase1Ability = new int[2] { 0, 1 };

        private int[] phase2Ability = new int[3] { 4, 5, 6 };

        private int[] phase3Ability = new int[2] { 2, 7 };

        private int[] phase4Ability = new int[2] { 3, 8 };

        [HideInInspector]
        public HealthCmp Health;

        private bool awakened;

        public int phase;

        /// <summary>
        /// Non-null while an ability runs, which blocks Update from starting another; the ability's
        /// Then callback clears it.
        /// </summary>
        private IPromise2 abilityPromise;

        /// <summary>
        /// True from SetPhase until the body's PlayWudi callback fires; Update waits meanwhile.
        /// </summary>
        private bool isPhaseChanging;

        private Queue<int> moveAbilities = new Queue<int>();

        public override Health2 Stats { get { return Health.UnitData; } }

        public bool Awakened { get { return awakened; } }

        public override Vector3 OriginPosition()
        {
            return Organs[0].transform.position;
        }

        public override IPromise2 Wakeup()
        {
            Promise promise = new Promise();
            // The Undead state is set at once, but IsAwake only turns true when the body's own
            // wakeup resolves, so Update stays idle until then.
            CameraController.Instance.Shake(0.2f, 0f, 30f, 2f, CameraController.ShakeType.Displace);
            (Organs[0] as SlimeBodyController).Wakeup()
            .Then(() =>
            {
                IsAwake = true;
                promise.Resolve();
            });
            Unit.Controller.SetState(UnitState2.Undead);
            return promise;
        }

        protected override void Awake()
        {
            base.Awake();
            Organs = new AbstractBossOrganController[1] {
                GetComponentInChildren<SlimeBodyController>()
            };
            AbilityGroups = new int[2][] {
                new int[1]{ 0 },
                new int[1]{ 1 }
            };
            // Zero cooldown and wakeup delay; pacing comes from waiting on each ability's promise
            // instead.
            AbilityCooldown = 0f;
            WakeupDelay = 0f;
            Health = GetComponent<HealthCmp>();
        }

        /// <summary>
        /// Enqueues every index of the current phase's set once, shuffled; e.g. phase 1 may yield
        /// 5, 4, 6, used over three free turns before the next refill. Phases outside 0 to 3 add
        /// nothing.
        /// </summary>
        private void GenerateMoveAbilities(Queue<int> moveAbilities)
        {
            if (phase == 0)
            {
                RandomHelper.Shuffle(phase1Ability);
                for (int i = 0; i < phase1Ability.Length; i++)
                {
                    moveAbilities.Enqueue(phase1Ability[i]);
                }
            }
            else if (phase == 1)
            {
                RandomHelper.Shuffle(phase2Ability);
                for (int i = 0; i < phase2Ability.Length; i++)
                {
                    moveAbilities.Enqueue(phase2Ability[i]);
                }
            }
            else if (phase == 2)
            {
                RandomHelper.Shuffle(phase3Ability);
                for (int i = 0; i < phase3Ability.Length; i++)
                {
                    moveAbilities.Enqueue(phase3Ability[i]);
                }
            }
            else if (phase == 3)
            {
                RandomHelper.Shuffle(phase4Ability);
                for (int i = 0; i < phase4Ability.Length; i++)
                {
                    moveAbilities.Enqueue(phase4Ability[i]);
                }
            }
        }
        private void Update()
        {
            if (Dead || !IsAwake)
            {
                return;
            }

            // A new ability needs the organ inactive, no phase change in progress and no pending
            // ability promise.
            if (!OrganList[0].Unit.Controller.Data.IsActive && !isPhaseChanging && abilityPromise == null)
            {
                if (moveAbilities.Count == 0)
                {
                    GenerateMoveAbilities(moveAbilities);
                }
                int index = moveAbilities.Dequeue();
                abilityPromise = OrganList[0].UseAbility(index);
                abilityPromise.Then(() =>
                {
                    abilityPromise = null;
                });
            }
        }
        /// <summary>
        /// 供编辑器使用, 绘制物体的最大移动范围
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Draws in local space, so the box and points follow the object's position, rotation
            // and scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawSphere(position1, 0.1f);
            Gizmos.DrawSphere(position2, 0.1f);
            Gizmos.DrawSphere(position3, 0.1f);
            Gizmos.DrawSphere(position4, 0.1f);
            Gizmos.DrawSphere(position5, 0.1f);
            for (int i = 0; i < path1.Length; i++)
            {
                Gizmos.DrawSphere(path1[i], 0.12f);
            }
        }
        public Rect GetMoveSpaceInWorld()
        {
            // Offsets by position only, ignoring rotation and scale; e.g. MoveSpace at (-5,-3)
            // size (10,6) with the object at (2,1) gives (-3,-2) with the same size.
            var rect = MoveSpace;
            rect.position += (Vector2)transform.position;
            return rect;
        }
        protected override void HandleDeath(Unit2 unit)
        {
            base.HandleDeath(unit);
            Debug.LogError("史莱姆死亡");
            SlimeBodyController slimeBodyController = Organs[0] as SlimeBodyController;
            slimeBodyController.Stop(false);

            CameraController cameraController = CameraController.Instance;
            // Saves the follow target and releases the camera so MoveToLookAt can pan to the body
            // over 1 s; the old target is restored 1 s later only if there was one.
            Transform previousFollowTarget = cameraController.FollowTarget;
            cameraController.FollowTarget = null;

            cameraController.MoveToLookAt(OriginPosition(), 1f).Then(() =>
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, delegate ()
                {
                    if (previousFollowTarget != null)
                    {
                        cameraController.FollowTarget = previousFollowTarget;
                    }
                }));
            });
            slimeBodyController.DelayDie();
        }
        /// <summary>
        /// 进入下一阶段
        /// </summary>
        /// <param name="newPhase"></param>
        public void SetPhase(int newPhase)
        {
            if (newPhase != phase)
            {
                // Only a step of exactly one is accepted; e.g. from phase 0, SetPhase(2) is
                // ignored and SetPhase(1) proceeds.
                if (newPhase == phase + 1)
                {
                    // Logs the phase one-based, so phase index 1 prints "phase:2".
                    Debug.Log("phase:" + (newPhase + 1));
                    isPhaseChanging = true;
                    SlimeBodyController slimeBodyController = Organs[0] as SlimeBodyController;
                    slimeBodyController.Invincible(true);
                    slimeBodyController.Stop(true);
                    // Drops the running ability and pending indices so the next refill uses the
                    // new phase's set.
                    abilityPromise = null;
                    moveAbilities.Clear();
                    phase = newPhase;
                    // Phase 3 resets the Undead state that Wakeup and earlier phases set.
                    if (phase != 3)
                    {
                        Unit.Controller.SetState(UnitState2.Undead);
                    }
                    else
                    {
                        Unit.Controller.ResetState(UnitState2.Undead);
                    }
                    slimeBodyController.PlayWudi(delegate ()
                    {
                        isPhaseChanging = false;
                    });
                    // Invincibility is lifted after 4 s by this coroutine, independently of when
                    // PlayWudi ends the phase change.
                    StartCoroutine(ShinkInvincibility(slimeBodyController));
                }
            }
        }

        private IEnumerator ShinkInvincibility(SlimeBodyController slime)
        {
            yield return new WaitForSeconds(4);
            slime.Invincible(false);
        }

        /// <summary>
        /// 决定被杀死后是否掉落物品, 若重写需要return true
        /// </summary>
        /// <param name="_position"></param>
        /// <param name="_dirVec"></param>
        /// <returns></returns>
        protected override bool TryHandleDrop(Vector2 _position, Vector3 _dirVec)
        {
            // Drops weapon 10104 only when the pool's unlock filter keeps it, and returns whether
            // the drop happened.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10104 }).Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10104, 1, 3, _position, _dirVec);
                return true;
            }
            return false;
        }
    }
}

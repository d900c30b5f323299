/*
 * Runs a Unity boss made of three organs: a body in slot 0 and left and right guards in slots 1
 * and 2, which Awake fills and Wakeup then starts. Once awake, Update hands each idle organ its
 * next ability index from a queue that is refilled from shuffled per-phase pools. It stores that
 * ability's promise so the organ gets nothing new until the promise resolves. Damage enters
 * through DecreaseThreeBlood, which splits it across the organs. CheckPhase compares their
 * combined health with fixed fractions and calls SetPhase, which moves one phase forward at a
 * time. HandleDeath kills every organ, pans the camera to the body and zeroes the health display.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using DG.Tweening;
using UnityEngine;
using Promises;

namespace Rebellion
{
    /// <summary>
    /// HealthCmp is required because Awake reads it with GetComponent, and Stats, death handling
    /// and phase checks all use its UnitData.
    /// </summary>
    [RequireComponent(typeof(HealthCmp))]
    public class SwordmanController : BossController
    {
        /// <summary>
        /// Rectangle in this object's local space, drawn by the gizmo and offset into world space
        /// by GetMoveSpaceInWorld.
        /// </summary>
        public Rect MoveSpace;
        /// <summary>
        /// Local-space points that OnDrawGizmosSelected marks with small spheres.
        /// </summary>
        public Vector2 position1;
        public Vector2 position2;
        public Vector2 position3;
        public Vector2 position4;
        public Vector2 position5;

        [HideInInspector]
        public HealthCmp Health;
        IPromise2 wakeupPromise = null;
        private bool engaged = false;
        private SwordmanGuardController leftGuard;
        private SwordmanGuardController rightGuard;
        private SwordmanBodyController body;
        /// <summary>
        /// Non-null while a body ability runs, so Update starts no other body ability; its Then
        /// callback or SetPhase sets it back to null.
        /// </summary>
        private IPromise2 physicalPromise;
        private IPromise2 guardPromise1;
        private IPromise2 guardPromise2;
        /// <summary>
        /// Set by SetPhase and cleared only by the PlayWudi callback; while true, Update starts no
        /// body abilities.
        /// </summary>
        private bool isWudi;
        /// <summary>
        /// Once set, DecreaseThreeBlood returns at once; nothing in this class clears it again.
        /// </summary>
        private bool dieThisFrame = false;
        /// <summary>
        /// CheckPhase sets this false on reaching the 40% threshold, and Update sets it true when
        /// the body may act in phase 3. Guard queues are refilled in phase 3 only while it is true.
        /// </summary>
        private bool canPhase3GuardAttack;

        public override Health2 Stats
        {
            get { return Health.UnitData; }
        }
        public bool IsEngaged { get { return engaged; } }
        public override Vector3 OriginPosition()
        {
            // Organs[0] is the body, as Awake assigns it.
            return Organs[0].transform.position;
        }
        /// <summary>
        /// The returned promise resolves only when the body's wakeup resolves, and that is also
        /// when IsAwake turns on so Update can act. The guard wakeups are started but not waited
        /// for. Organs must already be filled by Awake.
        /// </summary>
        public override IPromise2 Wakeup()
        {
            Promise promise = new Promise();
            CameraController.Instance.Shake(0.2f, 0, 30, 2f, CameraController.ShakeType.Displace);
            body = Organs[0] as SwordmanBodyController;
            body.Wakeup().Then(() =>
            {
                IsAwake = true;
                promise.Resolve();
            });
            leftGuard = Organs[1] as SwordmanGuardController;
            leftGuard.Wakeup();
            rightGuard = Organs[2] as SwordmanGuardController;
            rightGuard.Wakeup();
            if (BossMessageUI.Instance)
            {
                BossMessageUI.Instance.SetOtherBloodVisible(true);
            }
            Unit.Controller.SetState(UnitState2.Undead);
            return promise;
        }

        protected override void Awake()
        {
            base.Awake();
            // Fixed slots: 0 body, 1 left guard, 2 right guard. If several guards share a side,
            // the last one found keeps the slot.
            Organs = new AbstractBossOrganController[3];
            Organs[0] = GetComponentInChildren<SwordmanBodyController>();
            foreach (SwordmanGuardController controller in GetComponentsInChildren<SwordmanGuardController>())
            {
                if (controller.isLeft)
                {
                    Organs[1] = controller;
                }
                else
                {
                    Organs[2] = controller;
                }
            }
            // With both values at zero the boss has no initial cooldown or wakeup wait.
            AbilityCooldown = 0f;
            WakeupDelay = 0f;
            Health = GetComponent<HealthCmp>();
        }

        /// <summary>
        /// Selects the pools below: 0 to 3 map to the four arrays. Any other value gives no pool,
        /// so nothing gets queued.
        /// </summary>
        public int phase;
        // 用于攻击的对象
        private int[] attack_1 = new int[0];
        /// <summary>
        /// Body ability indices per phase. The phase-0 pool is empty, so the body starts no
        /// abilities before phase 1.
        /// </summary>
        private int[] attack_2 = new int[] { 0, 3, 1 };
        private int[] attack_3 = new int[] { 5, 6, 7 };
        private int[] attack_4 = new int[] { 0, 3, 1, 5 };
        /// <summary>
        /// Holds the body's ability indices still to play; it is refilled only once it is empty.
        /// </summary>
        private Queue<int> bodyQueue = new Queue<int>();
        /// <summary>
        /// Guard pools are shared by both guards. Phases 1 and 2 hold only index 4, so each guard
        /// repeats that ability.
        /// </summary>
        private int[] guard_1 = new int[] { 0, 1, 2 };
        private int[] guard_2 = new int[] { 4 };
        private int[] guard_3 = new int[] { 4 };
        private int[] guard_4 = new int[] { 0, 1, 2, 3 };

        /// <summary>
        /// guardQueue feeds the left guard (OrganList[1]) and guardQueue1 feeds the right
        /// (OrganList[2]).
        /// </summary>
        private Queue<int> guardQueue = new Queue<int>();
        private Queue<int> guardQueue1 = new Queue<int>();
        /// <summary>
        /// Seconds the body waits before its first ability in phase 1; SetPhase(1) resets it to
        /// 1.5.
        /// </summary>
        private float startInterval = 1.5f;

        /// <summary>
        /// Enqueues the current phase's pool in the order Shuffle leaves it, so one refill holds
        /// each index once. For example, phase 1 yields 0, 3 and 1 in some order.
        /// </summary>
        private void Random_GetOne(Queue<int> queue)
        {
            int[] pool = null;
            switch (phase)
            {
                case 0: pool = attack_1; break;
                case 1: pool = attack_2; break;
                case 2: pool = attack_3; break;
                case 3: pool = attack_4; break;
            }
            if (pool == null)
            {
                return;
            }
            global::Utils.RandomHelper.Shuffle(pool);
            foreach (int index in pool)
            {
                queue.Enqueue(index);
            }
        }

        /// <summary>
        /// Works like Random_GetOne but uses the guard pools. In phase 3 both guards draw all four
        /// of 0 to 3.
        /// </summary>
        private void Random_GetGuard(Queue<int> queue)
        {
            int[] pool = null;
            switch (phase)
            {
                case 0: pool = guard_1; break;
                case 1: pool = guard_2; break;
                case 2: pool = guard_3; break;
                case 3: pool = guard_4; break;
            }
            if (pool == null)
            {
                return;
            }
            global::Utils.RandomHelper.Shuffle(pool);
            foreach (int index in pool)
            {
                queue.Enqueue(index);
            }
        }

        private void Update()
        {
            // Nothing runs before Wakeup resolves or after death.
            if (Dead || !IsAwake)
            {
                return;
            }
            if (!OrganList[0].Unit.Controller.Data.IsActive)
            {
                bool startIntervalOver = true;
                // Only phase 1 counts down. At 60 fps, 1.5 s lasts about 90 frames before the body
                // may act; other phases skip the wait.
                if (phase == 1 && startInterval > 0)
                {
                    startIntervalOver = false;
                    startInterval -= Time.deltaTime;
                }
                if (!isWudi && physicalPromise == null && startIntervalOver)
                {
                    if (phase == 3)
                    {
                        // Reaching this point in phase 3 lets the guards refill their queues
                        // below.
                        canPhase3GuardAttack = true;
                    }
                    if (bodyQueue.Count == 0)
                    {
                        Random_GetOne(bodyQueue);
                    }
                    // Needed because a phase-0 refill adds nothing, which leaves the queue empty.
                    if (bodyQueue.Count > 0)
                    {
                        int index = bodyQueue.Dequeue();
                        physicalPromise = OrganList[0].UseAbility(index);
                        // Clearing the field when the ability finishes lets a later frame start
                        // the next queued index.
                        physicalPromise.Then(() => { physicalPromise = null; });
                    }
                }
            }
            // Left guard: it takes a new ability only when it is not active and has no pending
            // promise.
            if (!OrganList[1].Unit.Controller.Data.IsActive && guardPromise1 == null)
            {
                if (guardQueue.Count == 0)
                {
                    // In phase 3 a refill waits until the body has been allowed to act since the
                    // rebalance. The refill also makes the guard attackable again.
                    if (phase == 3)
                    {
                        if (canPhase3GuardAttack)
                        {
                            Random_GetGuard(guardQueue);
                            leftGuard.SetCanBeAttack(true);
                        }
                    }
                    else
                    {
                        Random_GetGuard(guardQueue);
                    }
                }
                if (guardQueue.Count > 0)
                {
                    int index = guardQueue.Dequeue();
                    guardPromise1 = OrganList[1].UseAbility(index);
                    guardPromise1.Then(() => { guardPromise1 = null; });
                }
            }
            // Mirrors the left-guard block for the right guard with guardQueue1 and guardPromise2.
            if (!OrganList[2].Unit.Controller.Data.IsActive && guardPromise2 == null)
            {
                if (guardQueue1.Count == 0)
                {
                    if (phase == 3)
                    {
                        if (canPhase3GuardAttack)
                        {
                            Random_GetGuard(guardQueue1);
                            rightGuard.SetCanBeAttack(true);
                        }
                    }
                    else
                    {
                        Random_GetGuard(guardQueue1);
                    }
                }
                if (guardQueue1.Count > 0)
                {
                    int index = guardQueue1.Dequeue();
                    guardPromise2 = OrganList[2].UseAbility(index);
                    guardPromise2.Then(() => { guardPromise2 = null; });
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Using the local-to-world matrix makes MoveSpace and the points appear relative to
            // this object.
            Gizmos.matrix = this.transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawSphere(position1, 0.1f);
            Gizmos.DrawSphere(position2, 0.1f);
            Gizmos.DrawSphere(position3, 0.1f);
            Gizmos.DrawSphere(position4, 0.1f);
            Gizmos.DrawSphere(position5, 0.1f);
        }

        /// <summary>
        /// Adds only the position and ignores rotation and scale. Example: MoveSpace at (-2,-1)
        /// with size (4,2) and the object at (10,0) gives a rect at (8,-1) with size (4,2).
        /// </summary>
        public Rect GetMoveSpaceInWorld()
        {
            var r = MoveSpace;
            r.position += ((Vector2)transform.position);
            return r;
        }
        /// <summary>
        /// 死亡
        /// </summary>
        /// <param name="unit">死亡的单位.</param>
        protected override void HandleDeath(Unit2 unit)
        {
            base.HandleDeath(unit);
            Debug.LogError("剑士死亡!");
            // All three organs die along with the boss.
            foreach (AbstractBossOrganController controller in Organs)
            {
                controller.Die2.Die(null, null, true);
            }
            var cameraController = CameraController.Instance;
            // Saves the follow target and frees the camera to pan to the body. One second after
            // the pan ends it restores the old target, if there was one.
            var m_LookAtOld = cameraController.FollowTarget;
            cameraController.FollowTarget = null;
            cameraController.MoveToLookAt(OriginPosition(), new float?(1)).Then(() =>
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, () =>
                {
                    if (m_LookAtOld != null)
                        cameraController.FollowTarget = m_LookAtOld;
                }));
            });

            // Stops the organs' tweens and coroutines so none keeps animating the dead boss.
            foreach (AbstractBossOrganController controller in Organs)
            {
                controller.transform.DOKill();
                controller.StopAllCoroutines();
            }
            var bossMessageUI = BossMessageUI.Instance;
            if (bossMessageUI)
            {
                BossMessageUI.Instance.SetOtherBloodVisible(false);
            }
            body.EnableBodyCol(false);
            // Zeroes the body's health and refreshes UI slot 0 so the bar shows empty.
            var bodyHealth = Health.UnitData;
            bodyHealth.Current = 0;
            if (bossMessageUI)
            {
                BossMessageUI.Instance.SetBossMessage(bodyHealth, false, 0);
            }
        }

        /// <summary>
        /// Acts only when ph is exactly phase + 1. From phase 0, SetPhase(2) does nothing, but
        /// CheckPhase calls 1 then 2 in turn, so one large drop can pass through both.
        /// </summary>
        public void SetPhase(int ph)
        {
            if (ph != phase)
            {
                if (ph == phase + 1)
                {
                    // The body turns invincible and stops, and its queue and promise are dropped.
                    // The next phase then starts fresh once isWudi clears.
                    isWudi = true;
                    var bodyCtrl = Organs[0] as SwordmanBodyController;
                    bodyCtrl.Invincible(true);
                    bodyCtrl.Stop();
                    bodyQueue.Clear();
                    physicalPromise = null;
                    phase = ph;
                    // The Undead state set in Wakeup is kept through phase 2 and removed on
                    // entering phase 3.
                    if (phase != 3)
                        Unit.Controller.SetState(UnitState2.Undead);
                    else
                        Unit.Controller.ResetState(UnitState2.Undead);
                    // Phase 1 clears both guard queues and restarts the body's start delay. Guards
                    // that are idle become unattackable, and the body collider is turned on.
                    if (ph == 1)
                    {
                        guardQueue.Clear();
                        guardQueue1.Clear();
                        startInterval = 1.5f;
                        if (!OrganList[1].Unit.Controller.Data.IsActive)
                            leftGuard.SetCanBeAttack(false);
                        if (!OrganList[2].Unit.Controller.Data.IsActive)
                            rightGuard.SetCanBeAttack(false);
                        bodyCtrl.EnableBodyCol(true);
                    }
                    else if (ph == 2)
                    {
                        bodyCtrl.StartPlayRain();
                    }
                    else if (ph == 3)
                    {
                        // An idle guard loses its leftover queue, so its next refill waits for the
                        // phase-3 gate in Update.
                        if (!OrganList[1].Unit.Controller.Data.IsActive)
                            guardQueue.Clear();
                        if (!OrganList[2].Unit.Controller.Data.IsActive)
                            guardQueue1.Clear();
                    }
                    // Body abilities resume only when this callback clears isWudi.
                    bodyCtrl.PlayWudi(() =>
                    {
                        isWudi = false;
                    });
                    // Invincibility ends on its own 4-second timer, apart from the PlayWudi
                    // callback; this runs on every phase change.
                    StartCoroutine(Phase1Promise(bodyCtrl));
                }
            }
        }


        IEnumerator Phase1Promise(SwordmanBodyController bodyCtrl)
        {
            yield return new WaitForSeconds(4f);
            bodyCtrl.Invincible(false);
        }

        /// <summary>
        /// Splits damage across the organs. With dec = 100 and all organs idle, delta = 33, each
        /// guard loses 33 and the body loses 100 - 66 = 34. With dec = 10.9, i_dec = 10 and delta =
        /// 3, so the body loses 4.
        /// </summary>
        public void DecreaseThreeBlood(float dec)
        {
            if (dieThisFrame)
            {
                return;
            }
            int i_dec = (int)dec;
            int delta = Mathf.FloorToInt(dec / 3);
            if (!OrganList[1].Unit.Controller.Data.IsActive)
            {
                var leftGuardOrgan = Organs[1] as SwordmanGuardController;
                leftGuardOrgan.Stats.Current -= delta;
                i_dec -= delta;
                // Health is clamped at zero and the guard dies, but its share still leaves i_dec,
                // so the body does not take it.
                if (leftGuardOrgan.Stats.Current <= 0)
                {
                    leftGuardOrgan.Stats.Current = 0;
                    leftGuardOrgan.Die2.Die(null, null, true);
                }

                var bossMessageUI = BossMessageUI.Instance;
                if (bossMessageUI)
                {
                    BossMessageUI.Instance.SetBossMessage(leftGuardOrgan.Stats, false, 1);
                }
            }
            else
            {
                // An active guard is zeroed rather than damaged, and the whole boss is flagged to
                // die this call.
                var leftGuardOrgan = Organs[1] as SwordmanGuardController;
                leftGuardOrgan.Stats.Current = 0;
                var bossMessageUI = BossMessageUI.Instance;
                if (bossMessageUI)
                {
                    BossMessageUI.Instance.SetBossMessage(leftGuardOrgan.Stats, false, 1);
                }
                dieThisFrame = true;
            }
            if (!OrganList[2].Unit.Controller.Data.IsActive)
            {
                var rightGuardOrgan = Organs[2] as SwordmanGuardController;
                rightGuardOrgan.Stats.Current -= delta;
                i_dec -= delta;
                if (rightGuardOrgan.Stats.Current <= 0)
                {
                    rightGuardOrgan.Stats.Current = 0;
                    rightGuardOrgan.Die2.Die(null, null, true);
                }

                var bossMessageUI = BossMessageUI.Instance;
                if (bossMessageUI)
                {
                    BossMessageUI.Instance.SetBossMessage(rightGuardOrgan.Stats, false, 2);
                }
            }
            else
            {
                var rightGuardOrgan = Organs[2] as SwordmanGuardController;
                rightGuardOrgan.Stats.Current = 0;
                var bossMessageUI = BossMessageUI.Instance;
                if (bossMessageUI)
                {
                    BossMessageUI.Instance.SetBossMessage(rightGuardOrgan.Stats, false, 2);
                }
                dieThisFrame = true;
            }
            var bodyHealth = Health.UnitData;
            // The body takes the remainder only while it is idle; if it is active it is zeroed and
            // the boss dies.
            if (!OrganList[0].Unit.Controller.Data.IsActive)
            {
                bodyHealth.Current -= i_dec;
            }
            else
            {
                bodyHealth.Current = 0;
                var bossMessageUI = BossMessageUI.Instance;
                if (bossMessageUI)
                {
                    BossMessageUI.Instance.SetBossMessage(bodyHealth, false, 0);
                }
                dieThisFrame = true;
            }
            // The boss dies when body health runs out or any branch above set the flag. Setting
            // the flag again blocks any later damage.
            if (bodyHealth.Current <= 0 || dieThisFrame)
            {
                GetComponent<DeathComponent>().Die(null, null, true);
                dieThisFrame = true;
            }
        }

        public void CheckPhase()
        {
            var bodyHealth = Health.UnitData;
            // Example: maxes of 100, 100 and 300 give a total of 500, so the thresholds are 400,
            // 335 and 200.
            int total = this.leftGuard.Stats.Max + this.rightGuard.Stats.Max + bodyHealth.Max;
            int curr = this.leftGuard.Stats.Current + this.rightGuard.Stats.Current + bodyHealth.Current;
            if (curr <= 0.8f * total)
                SetPhase(1);
            if (curr <= 0.67f * total)
                SetPhase(2);
            // At or below 40%, the combined health is split evenly on every call, not only the
            // first. For example, 190 becomes 63 each, and the remainder of 1 is dropped.
            if (curr <= 0.4f * total)
            {
                int share = Mathf.FloorToInt(curr / 3f);
                bodyHealth.Current = share;
                this.leftGuard.Stats.Current = share;
                this.rightGuard.Stats.Current = share;
                canPhase3GuardAttack = false;
                SetPhase(3);
            }
        }

        protected override bool TryHandleDrop(Vector2 position, Vector3 direction)
        {
            // Drops item 20000 only when the filter returns it as unlocked, and returns true only
            // when a drop happened.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 20000 }).Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(20000, 1, 3, position, direction);
                return true;
            }
            return false;
        }
    }
}

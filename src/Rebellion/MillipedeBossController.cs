/*
 * Runs a millipede boss in four health phases, each with its own set of abilities. Wakeup shakes
 * the camera and, after two seconds, wakes the main body organ and marks the boss awake. From then
 * on Update starts Run whenever no ability loop is active. Testphase advances Phase one step as
 * health falls past each threshold, and TurnAbilities swaps in that phase's ability groups.
 * Clearing controlCoroutine is what lets Update start a fresh loop with the new groups.
 */
using UnityEngine;
using Promises;
using System;

namespace Rebellion
{
    [RequireComponent(typeof(HealthCmp))]
    public class MillipedeBossController : BossController
    {

        public Rect MoveSpace;

        [HideInInspector]
        public HealthCmp Health;

        public override Health2 Stats { get { return Health.UnitData; } }
        private int _phase;
        public int Phase
        {
            get
            {
                return _phase;
            }
            private set
            {
                _phase = value;
            }
        }

        public Transform BulletPoint1;
        public Transform BulletPoint2;
        public Transform BulletPoint3;
        public Transform BulletPoint4;

        /// <summary>
        /// Applies the current phase's abilities without spawners, and resolves only once the
        /// two-second delay has woken the body organ and set IsAwake.
        /// </summary>
        public override IPromise2 Wakeup()
        {
            Debug.Log("wake up");

            var p = new Promise();
            TurnAbilities(Phase, false);
            CameraController.Instance.Shake(.2f, 0f, 30f, 2f, CameraController.ShakeType.Displace);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, () =>
            {
                (Organs[0] as MillipedeBossBodyController).Wakeup();
                IsAwake = true;
                p.Resolve();
            }));
            return p;
        }

        /// <summary>
        /// Holds the active ability loop. While it is non-null, Update starts no new loop. Run's
        /// Finally and TurnAbilities both reset it to null.
        /// </summary>
        IPromise2 controlCoroutine;

        /// <summary>
        /// Health-fraction thresholds for leaving phases 0, 1 and 2. Testphase also uses them to
        /// clamp health when a phase ends.
        /// </summary>
        private float[] multiple = { .8f, .75f, .375f };

        protected override void Awake()
        {
            base.Awake();

            Organs = new AbstractBossOrganController[2];
            Organs[0] = GetComponentInChildren<MillipedeBossBodyController>();
            Organs[1] = GetComponentInChildren<MillipedeBossBody2Controller>();

            // These six single-ability groups apply only until TurnAbilities replaces them for a
            // phase.
            AbilityGroups = new int[6][];
            AbilityGroups[0] = new int[1] { 0 };
            AbilityGroups[1] = new int[1] { 1 };
            AbilityGroups[2] = new int[1] { 2 };
            AbilityGroups[3] = new int[1] { 3 };
            AbilityGroups[4] = new int[1] { 4 };
            AbilityGroups[5] = new int[1] { 5 };

            Health = GetComponent<HealthCmp>();
        }

        protected override void Start()
        {
            base.Start();
        }

        void Update()
        {
            if (Dead || !IsAwake)
                return;
            if (controlCoroutine == null)
            {
                controlCoroutine = Run();
                // Clearing the field on settle, whether success or failure, lets the next frame
                // start another loop.
                controlCoroutine.Finally(() => controlCoroutine = null);
            }
        }

        public IPromise2 Run()
        {
            // Randomises the order of the current groups before each pass.
            global::Utils.RandomHelper.Shuffle(AbilityGroups);
            var p = new Promise();
            try
            {
                ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay, null, null, null, (a) =>
                {
                    if (a)
                        p.Resolve();
                    else p.Reject(new Exception("ability faield!"));
                });
            }
            catch (Exception e)
            {
                Debug.Log(e);
                // Only exceptions thrown synchronously while starting the loop reach this handler.
                // They are logged and rethrown, so the promise is never returned.
                throw;
            }
            return p;
        }

        void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
        }

        public Rect GetMoveSpaceInWorld()
        {
            var m = MoveSpace;
            // Only the position is added, so rotation and scale are not applied. For example, a
            // MoveSpace at (-5,-2) of size (10,4) on a boss at (20,0) becomes a rect at (15,-2)
            // centred on (20,0).
            m.position += (Vector2)transform.position;
            return m;
        }

        public override Vector3 OriginPosition()
        {
            return GetMoveSpaceInWorld().center;
        }


        protected override void HandleDeath(Unit2 d)
        {
            base.HandleDeath(d);
            // Each organ is killed along with the boss, so every entry in Organs is expected to be
            // set.
            foreach (var chain in Organs)
            {
                chain.Die2.Die(null, null, true);
            }
        }

        public bool Testphase()
        {
            // Health 700 of 1000 gives 0.7. That is not above 0.8 or 0.75 but is above 0.375, so
            // the computed phase is 2.
            float life = Health.UnitData.Current / (float)Health.UnitData.Max;
            int phase = 0;
            if (life > multiple[0])
                phase = 0;
            else if (life > multiple[1])
                phase = 1;
            else if (life > multiple[2])
                phase = 2;
            else phase = 3;
            if (phase == Phase)
                return false;
            // The boss moves up only one phase per call. From Phase 0 in the example above,
            // Current is set to 1000*0.8=800, Phase becomes 1, and the method returns true.
            Health.UnitData.Current = (int)(Health.UnitData.Max * multiple[Phase]);
            Phase++;
            return true;
        }

        public IPromise2 TurnAbilities(int index, bool spawner = true)
        {
            var pro = new Promise();
            // Phases 0 to 2 keep the boss in the Undead state. Only phase 3 clears it.
            if (index != 3) { 
                Unit.Controller.SetState(UnitState2.Undead);
            }
            else {
                Unit.Controller.ResetState(UnitState2.Undead);
            }
            // Stops the abilities already queued before the groups are replaced.
            StopUseAbilityByOrder();
            (Organs[0] as MillipedeBossBodyController).TurnAbilities(index, spawner).Finally(() =>
            {
                // Resolves only once the body organ has switched, and frees Update to start a loop
                // over the new groups.
                controlCoroutine = null;
                pro.Resolve();
            });

            switch (index)
            {
                case 0:
                    AbilityGroups = new int[2][];
                    AbilityGroups[0] = new int[1] { 0 };
                    AbilityGroups[1] = new int[1] { 1 };
                    break;
                case 1:
                    AbilityGroups = new int[3][];
                    AbilityGroups[0] = new int[1] { 0 };
                    AbilityGroups[1] = new int[1] { 1 };
                    AbilityGroups[2] = new int[] { 6 };
                    break;
                case 2:
                    // From phase 2 onward there is no cooldown between abilities and a shorter
                    // wake-up delay.
                    AbilityCooldown = .0f;
                    WakeupDelay = 1f;
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[1] { 0 };
                    AbilityGroups[1] = new int[1] { 1 };
                    AbilityGroups[2] = new int[] { 2 };
                    AbilityGroups[3] = new int[] { 6 };
                    break;
                case 3:
                    AbilityCooldown = .0f;
                    WakeupDelay = .5f;
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 1 };
                    AbilityGroups[1] = new int[] { 5 };
                    AbilityGroups[2] = new int[1] { 0 };
                    AbilityGroups[3] = new int[] { 6 };
                    break;
            }

            return pro;
        }

        protected override bool TryHandleDrop(Vector2 position, Vector3 bias)
        {
            // Drops item 10136 only when the filter reports it as unlocked. Returning true tells
            // the caller that the drop was handled here.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10136 }).Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10136, 1, 3, position, bias);
                return true;
            }
            return false;
        }
    }
}

/*
 * Runs a boss that wanders inside a rectangle and fires shuffled ability groups, with a different
 * ability set for each of four health phases. Awake registers the single body organ and sets the
 * loop's cooldown and wake delay. Wakeup loads the current phase's abilities, shakes the camera
 * and sets IsAwake after two seconds. After that, Update starts a Run whenever none is pending;
 * each Run hands movement and idle callbacks to ExecuteAbilityLoop. Testphase moves Phase forward
 * by one step when health crosses a threshold, TurnAbilities swaps the ability groups and the
 * Undead state, and HandleDeath kills the organs and pans the camera to the body.
 */
using Promises;
using UnityEngine;

namespace Rebellion
{
    public class WolfKingController : BossController
    {
        /// <summary>
        /// This reads through Health, which Awake sets, so Stats is not usable before Awake.
        /// </summary>
        override public Health2 Stats => Health.UnitData;

        /// <summary>
        /// Run checks the body's localPosition against this rectangle, and the gizmo draws it with
        /// this transform's matrix.
        /// </summary>
        public Rect MoveSpace;
        [HideInInspector]
        public HealthCmp Health;

        /// <summary>
        /// Health fractions that split the phases: above 0.83333 is phase 0, above 0.66666 phase 1,
        /// above 0.33333 phase 2, and anything else phase 3.
        /// </summary>
        float[] phaseThresholds = new float[] { 0.83333f, 0.66666f, 0.33333f };
        public int Phase { get; private set; }
        /// <summary>
        /// The pending Run; null lets Update start another one.
        /// </summary>
        IPromise2 runPromise;


        protected override void Awake()
        {
            base.Awake();
            // Organs[0] must be the WolfKingBodyController, because OriginPosition, Run and
            // TurnAbilities index or cast it.
            Organs = new AbstractBossOrganController[] {
                GetComponentInChildren<WolfKingBodyController>()
            };
            Health = GetComponent<HealthCmp>();

            // Run passes AbilityCooldown and WakeupDelay straight to ExecuteAbilityLoop.
            Phase = 0;
            AbilityCooldown = 0f;
            WakeupDelay = 2f;
        }

        protected override void Start()
        {
            base.Start();
        }

        public override Vector3 OriginPosition()
        {
            return Organs[0].transform.position;
        }

        public override IPromise2 Wakeup()
        {
            var promise = new Promise();
            Debug.Log("wake up");
            // Loads the phase's abilities without animation. Update does nothing until IsAwake
            // becomes true in the delayed callback.
            TurnAbilities(Phase, false);
            CameraController.Instance.Shake(0.2f, 0, 30, 2f, CameraController.ShakeType.Displace);
            
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, () => {
                IsAwake = true;
                promise.Resolve();
            }));
            return promise;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
        }
        void Update()
        {
            if (Dead || !IsAwake)
                return;

            // Only one Run at a time. Clearing runPromise when it settles, resolved or rejected,
            // lets the next frame start a fresh loop with a new shuffle.
            if (runPromise == null)
            {
                runPromise = Run();
                runPromise.Finally(() =>
                {
                    runPromise = null;
                });
            }
        }

        public IPromise2 Run()
        {
            var promise = new Promise();
            // The groups are shuffled in place, so each Run goes through them in a new random
            // order.
            Utils.RandomHelper.Shuffle(AbilityGroups);
            var ab = Organs[0] as WolfKingBodyController;
            var ab_ = ab.GetComponent<ModelCmp>();
            Vector2 direction = Vector2.zero;
            ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay, () => {
                // Random.Range(-1f, 1f) > 0 is roughly a coin flip between heading for the player
                // and a random angle; with no PlayerUnit the heading is always random.
                if (Random.Range(-1f, 1f) > 0 && PlayerUnit)
                {
                    direction = ((Vector2)(PlayerUnit.transform.position - ab.transform.position)).normalized;
                }
                else
                {
                    direction = Utils.GeometryUtils.RadianToVector2(Random.Range(0f, Mathf.PI * 2));
                }
                ab.Move(direction, 0.7f, true);
                return false;
            }, () =>
            {
                // Looks ahead by one frame's travel plus the root width: at speed 5, dt 0.02 and
                // width 1, the point checked is 1.07 units ahead. If that point leaves MoveSpace,
                // the heading turns by a random 90 to 134 degrees, because the integer Range
                // excludes its maximum.
                if (!MoveSpace.Contains((Vector2)ab.transform.localPosition + direction * (ab.MovementSpeed * 0.7f * Time.deltaTime + ab_.RootBounds.size.x)))
                {
                    direction = Quaternion.Euler(0, 0, Random.Range(90, 135)) * direction;
                }
                ab.Move(direction, 0.7f, false);
                return false;
            },
            () => {
                ab.Idle(true);
                return false;
            }, (success) => {
                // A rejection still clears runPromise through the Finally in Update, so the next
                // frame starts a new Run.
                if (success)
                    promise.Resolve();
                else
                    promise.Reject(new System.Exception("ability faield!"));
            });
            return promise;
        }

        /// <summary>
        /// Progress is Current/Max, so 500/1000 gives 0.5 and phase 2. When the computed phase
        /// differs, Current is set to Max times the threshold of the old Phase and Phase moves up
        /// by only one. For example, from phase 0, a drop from 1000 to 500 sets Current to 833 and
        /// Phase to 1; the next call then sees 0.833, which is phase 1, and returns false, so one
        /// big hit cannot skip a phase.
        /// </summary>
        public bool Testphase()
        {
            //判斷是否該轉變技能
            float progress = (float)(Health.UnitData.Current) / Health.UnitData.Max;

            int currentPhase = 0;
            if (progress > phaseThresholds[0])
            {
                currentPhase = 0;
            }
            else if (progress > phaseThresholds[1])
            {
                currentPhase = 1;
            }
            else if (progress > phaseThresholds[2])
            {
                currentPhase = 2;
            }
            else
            {
                currentPhase = 3;
            }
            if (currentPhase == Phase)
                return false;

            Health.UnitData.Current = (int)(Health.UnitData.Max * phaseThresholds[Phase]);
            Phase++;
            return true;
        }

        public IPromise2 TurnAbilities(int phase, bool animate = true)
        {

            var promise = new Promise();
            // Phases 0 to 2 set Undead, and only phase 3 clears it.
            if (phase != 3)///转阶段中
            {
                Unit.Controller.SetState(UnitState2.Undead);
            }
            else
            {
                Unit.Controller.ResetState(UnitState2.Undead);
            }
            // Ability use stops before the body's transition. AbilityGroups is replaced right
            // away, but runPromise is cleared and the returned promise resolves only after the
            // body's TurnAbilities resolves.
            StopUseAbilityByOrder();
            (Organs[0] as WolfKingBodyController).TurnAbilities(animate).Then(()=> {
                runPromise = null;
                promise.Resolve();
            });
            // Each group holds a single ability index; phases 0, 1 and 3 have four groups and
            // phase 2 has eight. Any other phase value leaves AbilityGroups unchanged.
            switch (phase)
            {
                case 0:
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 0 };
                    AbilityGroups[1] = new int[] { 1 };
                    AbilityGroups[2] = new int[] { 4 };
                    AbilityGroups[3] = new int[] { 5 };
                    break;
                case 1:
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 2 };
                    AbilityGroups[1] = new int[] { 4 };
                    AbilityGroups[2] = new int[] { 7 };
                    AbilityGroups[3] = new int[] { 5 };
                    break;
                case 2:
                    AbilityGroups = new int[8][];
                    AbilityGroups[0] = new int[] { 3 };
                    AbilityGroups[1] = new int[] { 2 };
                    AbilityGroups[2] = new int[] { 8 };
                    AbilityGroups[3] = new int[] { 9 };
                    AbilityGroups[4] = new int[] { 10 };
                    AbilityGroups[5] = new int[] { 11 };
                    AbilityGroups[6] = new int[] { 4 };
                    AbilityGroups[7] = new int[] { 5 };
                    break;
                case 3:
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 6 };
                    AbilityGroups[1] = new int[] { 12 };
                    AbilityGroups[2] = new int[] { 13 };
                    AbilityGroups[3] = new int[] { 14 };
                    break;
            }
            return promise;
        }

        protected override void HandleDeath(Unit2 killer)
        {
            base.HandleDeath(killer);
            StopUseAbilityByOrder();
            foreach (var organ in Organs)
            {
                organ.Die2.Die(null, null, true);
            }


            // The camera stops following, pans to the body over 1, then after a further 1 s
            // follows the previous target again, if there was one.
            var cameraController = CameraController.Instance;
            var player = cameraController.FollowTarget;
            cameraController.FollowTarget = null;
            cameraController.MoveToLookAt(OriginPosition(), 1).Then(() => {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () => {
                    if(player != null)
                        cameraController.FollowTarget = player;
                }));
            });
        }
        protected override bool TryHandleDrop(Vector2 dropPosition, Vector3 sourcePosition)
        {
            // Drops weapon 20002 only when the pool's unlock filter returns it, and reports
            // whether a drop happened.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new[] { 20002 }).Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(20002, 1, 3, dropPosition, sourcePosition);
                return true;
            }
            return false;
        }
    }
}

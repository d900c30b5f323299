/*
 * Runs a boss with one body organ that wakes up, keeps an ability loop going and moves through
 * four health phases. Awake fills the organ array and placeholder ability groups. Wakeup sets up
 * the phase abilities, shakes the camera and, two seconds later, marks the boss awake and starts
 * the body's passive abilities. From then on Update calls Run again whenever no loop promise is
 * held. Testphase moves the phase forward one step when health crosses a threshold, and
 * TurnAbilities rebuilds AbilityGroups for a given phase. On death every organ dies and the camera
 * pans to the body, then goes back to what it was following.
 */
using System;
using System.Linq;
using UnityEngine;
using Promises;

namespace Rebellion
{
    [RequireComponent(typeof(HealthCmp))]
    public class BeeBossController : BossController
    {
        /// <summary>
        /// Area the body may wander in. It is drawn in this transform's local space, and Run tests
        /// the body's localPosition against it.
        /// </summary>
        public Rect MoveSpace;

        public override Health2 Stats { get { return Health.UnitData; } }

        [HideInInspector]
        public HealthCmp Health;

        /// <summary>
        /// Promise of the ability loop that is running now; null means none is running. Both
        /// Update's Finally and TurnAbilities clear it.
        /// </summary>
        private IPromise2 skillCoroutine;
        private int m_Phase;
        public int Phase
        {
            get
            {
                return m_Phase;
            }
            private set
            {
                m_Phase = value;
            }
        }


        protected override void Awake()
        {
            base.Awake();

            // The only organ is the body found among the children, and later code casts Organs[0]
            // to it.
            Organs = new AbstractBossOrganController[1];
            Organs[0] = GetComponentInChildren<BeeBossBodyController>();

            // Four one-element groups that each hold ability 0 by default. They are replaced as
            // soon as Wakeup calls TurnAbilities.
            AbilityGroups = new int[4][];
            for (var i = 0; i < 4; ++i)
            {
                AbilityGroups[i] = new int[1];
            }
            Health = GetComponent<HealthCmp>();


            AbilityCooldown = 0;
            WakeupDelay = 3;
        }

        protected override void Start()
        {
            base.Start();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);

            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
        }

        public override Vector3 OriginPosition()
        {
            return Organs[0].transform.position;
        }

        //start battle
        public override IPromise2 Wakeup()
        {
            Debug.Log("wake up");

            var job = new Promise();
            // Phase is still 0 at this point, so this installs the phase 0 groups and keeps the
            // Undead state on.
            TurnAbilities(Phase, false);
            CameraController.Instance.Shake(0.2f, 0, 30, 2f, CameraController.ShakeType.Displace);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, () =>
            {
                IsAwake = true;
                var bodyController = Organs[0] as BeeBossBodyController;
                bodyController.StartupPassiveAbility0();
                bodyController.StartupPassiveAbility1();
                job.Resolve();
            }));
            return job;
        }


        private void Update()
        {
            if (Dead)
            {
                return;
            }

            if (!IsAwake)
            {
                return;
            }

            // A null promise means no loop is running. Finally clears it, whether the loop ended
            // or failed, so the next frame starts a fresh cycle; Done still reports a failure.
            if (skillCoroutine == null)
            {
                skillCoroutine = Run();
                skillCoroutine.Finally(() =>
                {
                    skillCoroutine = null;
                }).Done();
            }
        }

        public IPromise2 Run()
        {
            // Reorders the groups at the start of every cycle.
            global::Utils.RandomHelper.Shuffle(AbilityGroups);
            var job = new Promise();

            var body = Organs[0] as BeeBossBodyController;
            var model = body.GetComponent<ModelCmp>();
            var dir = new Vector2();
            // The three callbacks pick a heading, steer the body within MoveSpace and make it
            // idle. The last callback settles this method's promise.
            ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay, () =>
             {
                 // Range(-1f, 1f) > 0 gives about an even chance of heading for the player.
                 // Otherwise, or when there is no player, a random angle is used.
                 if (UnityEngine.Random.Range(-1f, 1f) > 0 && PlayerUnit != null)
                 {
                     dir = ((Vector2)(PlayerUnit.transform.position - body.transform.position)).normalized;
                 }
                 else
                 {
                     dir = global::Utils.GeometryUtils.RadianToVector2(UnityEngine.Random.Range(0, 2f * Mathf.PI));
                 }
                 body.Move(dir, 0.7f, true);
                 return false;
             }, () =>
             {

                 // Looks one frame's step ahead and adds the model's width as a margin, so the
                 // body turns before its edge leaves MoveSpace.
                 var newDir = (Vector2)body.transform.localPosition + dir * (body.MovementSpeed * 0.7f * Time.deltaTime + model.RootBounds.size.x);
                 if (!MoveSpace.Contains(newDir))
                 {
                     // The integer overload of Range gives 90 to 134 degrees. For example, a
                     // heading of (1,0) turned by 90 becomes (0,1).
                     dir = Quaternion.Euler(0, 0, UnityEngine.Random.Range(90, 135)) * dir;
                 }

                 body.Move(dir, 0.7f, false);
                 return false;
             }, () =>
             {
                 body.Idle(true);
                 return false;
             }, (result) =>
             {
                 if (result)
                 {
                     job.Resolve();
                 }
                 else
                 {
                     // A rejection still reaches Update's Finally, which clears skillCoroutine so
                     // a new cycle can start.
                     job.Reject(new Exception("ability faield!"));
                 }
             });

            return job;
        }

        /// <summary>
        /// Health fractions where phases 1, 2 and 3 begin, indexed by the phase being left.
        /// </summary>
        private float[] phaseStart = { 0.83333f, 0.66666f, 0.33333f };

        /// <summary>
        /// Returns true when the phase moves forward. It moves one step per call, even when health
        /// has dropped past several thresholds.
        /// </summary>
        public bool Testphase()
        {
            float healthPercent = (float)Health.UnitData.Current / Health.UnitData.Max;
            int currHealthPhase = 0;
            if (healthPercent > phaseStart[0])
            {
                currHealthPhase = 0;
            }
            else if (healthPercent > phaseStart[1])
            {
                currHealthPhase = 1;
            }
            else if (healthPercent > phaseStart[2])
            {
                currHealthPhase = 2;
            }
            else
            {
                currHealthPhase = 3;
            }

            if (currHealthPhase == Phase)
            {
                return false;
            }

            // Sets health to the boundary of the phase being left. For example, with Max 1000,
            // Current 500 and Phase 0, the fraction 0.5 maps to phase 2, so Current becomes
            // (int)833.33 = 833 and Phase becomes 1.
            Health.UnitData.Current = (int)(Health.UnitData.Max * phaseStart[Phase]);
            Phase++;
            return true;
        }

        public IPromise2 TurnAbilities(int phase, bool close = true)
        {
            var job = new Promise();

            // Only in phase 3 is the Undead state removed. In earlier phases it stays set.
            if (phase == 3)
            {
                Unit.Controller.ResetState(UnitState2.Undead);
            }
            else
            {
                Unit.Controller.SetState(UnitState2.Undead);
            }
            StopUseAbilityByOrder();
            (Organs[0] as BeeBossBodyController).TurnAbilities(close).Done(() =>
            {
                skillCoroutine = null;
                job.Resolve();
            });


            // Any phase outside 0 to 3 leaves AbilityGroups unchanged.
            switch (phase)
            {
                case 0:
                    AbilityGroups = new int[2][];
                    AbilityGroups[0] = new int[1];
                    AbilityGroups[1] = new int[] { 2 };
                    break;
                case 1:
                    AbilityGroups = new int[3][];
                    AbilityGroups[0] = new int[] { 4 };
                    AbilityGroups[1] = new int[] { 5 };
                    AbilityGroups[2] = new int[] { 8 };
                    break;
                case 2:
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 3 };
                    AbilityGroups[1] = new int[] { 9 };
                    AbilityGroups[2] = new int[] { 10 };
                    AbilityGroups[3] = new int[] { 1 };
                    break;
                case 3:
                    AbilityGroups = new int[4][];
                    AbilityGroups[0] = new int[] { 6 };
                    AbilityGroups[1] = new int[] { 11 };
                    AbilityGroups[2] = new int[] { 12 };
                    AbilityGroups[3] = new int[] { 7 };
                    break;
            }

            return job;
        }

        protected override void HandleDeath(Unit2 _damageData)
        {
            base.HandleDeath(_damageData);
            foreach (var organ in Organs)
            {
                // Every organ is killed along with the boss.
                organ.Die2.Die(null, null, true);
            }

            var camera = CameraController.Instance;
            // Saves the follow target so it can be restored after the camera has panned to the
            // body and waited one second.
            var followRef = camera.FollowTarget;
            camera.FollowTarget = null;
            camera.MoveToLookAt(OriginPosition(), 1f).Done(() =>
            {
                //wait a while
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () =>
                {
                    if (followRef != null)
                    {
                        camera.FollowTarget = followRef;
                    }
                }));
            });
        }

        protected override bool TryHandleDrop(Vector2 _currentPosition, Vector3 _disVector)
        {
            // The weapon with id 10089 is dropped only if the filter returns it. True means an
            // item was dropped.
            var foundEquip = Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10089 });
            if (foundEquip.Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10089, 1, 3, _currentPosition, _disVector);
                return true;
            }
            return false;
        }
    }
}

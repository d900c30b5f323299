/*
 * Controls a two-part boss whose active part, a ship or a man found among its children, is picked
 * with SetCurrentOrgan and supplies the boss's health and position. Once the boss is awake, Update
 * starts a Run whenever none is pending. Run shuffles the current ability groups and hands
 * movement and stop callbacks to the base class's ability loop. The run is cleared when its
 * promise settles, so the next frame starts another. Testphase advances the phase by one as health
 * falls past fixed ratios, and TurnAbilities swaps the ability groups and the Undead state for a
 * phase, then drops the run so the new set takes effect.
 */
using UnityEngine;
using Promises;
using Utils;

namespace Rebellion
{
    public class ShipAndMan : BossController
    {
        public Rect MoveSpace;

        private IPromise2 currentRun;
        private BossOrganController currentOrgan;
        /// <summary>
        /// Both read the organ chosen by SetCurrentOrgan, so SetCurrentOrgan must have run before
        /// they are used.
        /// </summary>
        public override Health2 Stats => currentOrgan.Stats;
        public override Vector3 OriginPosition() => this.currentOrgan.transform.position;

        TrashManRecycleBin recycleBin0, recycleBin1, recycleBin2, recycleBin3, recycleBin4, recycleBin5, recycleBin6,
            recycleBin7;

        int phase;
        public int Phase
        {
            get => phase;
            private set { phase = value; }
        }
        protected override void Awake()
        {
            base.Awake();

            // Index 0 is the ship and index 1 the man; SetCurrentOrgan takes these indices.
            Organs = new AbstractBossOrganController[2];
            Organs[0] = GetComponentInChildren<ShipController>();
            Organs[1] = GetComponentInChildren<ManController>();
            AbilityCooldown = 1;
            WakeupDelay = 2;
        }
        public override IPromise2 Wakeup()
        {
            var promise = new Promise();
            Debug.Log("weakup");
            CameraController.Instance.Shake(0.1f, 0, 30, 1f, CameraController.ShakeType.Displace);
            // IsAwake is set one second after the shake starts, and the returned promise is
            // fulfilled at that same moment.
            this.StartCoroutine(CoroutineExtensions.YieldDelay(this, 1, () =>
            {
                IsAwake = true;
                promise.Fulfill();
            }));
            return promise;
        }
        protected override void Start()
        {
            base.Start();
        }
        void Update()
        {
            if (Dead || !IsAwake)
                return;

            if (currentRun == null)
            {
                currentRun = Run();
                // Finally clears the field whether the run succeeds or fails, so a new Run begins
                // on the following frame.
                currentRun.Finally(ClearCurrentRun);
            }
        }
        public IPromise2 Run()
        {
            global::Utils.RandomHelper.Shuffle(AbilityGroups);
            var promise = new Promise();

            var moveArea = MoveSpace;
        
            // Only the corner is mapped to world space; width and height stay in local units, so
            // the transform's scale and rotation don't change the area's size.
            moveArea.position = transform.localToWorldMatrix.MultiplyPoint3x4(MoveSpace.position);

            ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay,
                () =>
                {
                    // A fresh random point inside the area is picked each time this callback runs,
                    // and whichever organ is active heads for it.
                    Vector2 target = new Vector2(
                        UnityEngine.Random.Range(moveArea.xMin, moveArea.xMax),
                        UnityEngine.Random.Range(moveArea.yMin, moveArea.yMax));
                    var ship = currentOrgan as ShipController;
                    if (ship)
                        ship.MoveToPositionByAcc(target, 5, 1);

                    var man = currentOrgan as ManController;
                    if (man)
                        man.MoveToPosition(target);
                    return false;

                },
                null,
                () =>
                {
                    var ship = currentOrgan as ShipController;
                    if (ship)
                        ship.StopMoveToPosition();
                    var man = currentOrgan as ManController;
                    if (man)
                        man.Idle();
                    return false;
                },
                (succeeded) =>
                {
                    if (succeeded)
                        promise.Fulfill();
                    else
                        promise.Fail(new System.Exception("ability faield!"));
                }
            );

            return promise;
        }

        private float[] phaseThresholds = new float[] { 0.83333f, 0.66666f, 0.33333f };

        public void SetCurrentOrgan(int organIndex)
        {
            currentOrgan = Organs[organIndex] as BossOrganController;
            currentOrgan.gameObject.SetActive(true);
            // Dropping the run makes Update start a new one on the next frame, using the new
            // organ.
            currentRun = null;

            switch (organIndex)
            {
                case 0:
                    Phase = 0;
                    TurnAbilities(Phase, false);
                    break;
                case 1:
                    Phase = 0;
                    TurnAbilities(Phase, false);
                    // Only the man's case pushes its health to the boss UI.
                    BossMessageUI.Instance.SetBossMessage(Stats.Max, Stats.Current, true);
                    break;

            }
        }

        public bool Testphase()
        {
            // The cast avoids integer division: a Current of 450 out of a Max of 600 gives 0.75,
            // which falls in phase 1.
            float healthRatio = (float)currentOrgan.Stats.Current / currentOrgan.Stats.Max;
            int targetPhase = 0;
            if (healthRatio > phaseThresholds[0])
                targetPhase = 0;
            else if (healthRatio > phaseThresholds[1])
                targetPhase = 1;
            else if (healthRatio > phaseThresholds[2])
                targetPhase = 2;
            else
                targetPhase = 3;

            if (targetPhase == Phase)
                return false;

            // Health is set to the boundary of the phase being left and Phase rises by one, so one
            // call never skips a phase: from phase 0 at 0.75, Current becomes (int)(600 * 0.83333)
            // = 499 and Phase becomes 1. A hit that crosses more than one threshold is partly
            // undone this way.
            currentOrgan.Stats.Current = (int)(currentOrgan.Stats.Max * phaseThresholds[Phase]);
            Phase++;
            return true;
        }
        public IPromise2 TurnAbilities(int phaseIndex, bool showMessage = true)
        {
            var promise = new Promise();
            StopUseAbilityByOrder();
            if (currentOrgan is ShipController ship)
            {
                // The returned promise is fulfilled only when the organ's own switch completes,
                // and the run is dropped at that point so the next Run uses the new groups; if
                // neither organ is active, the promise never settles.
                ship.TurnAbilities().AndThen(() =>
                {

                    currentRun = null;
                    promise.Fulfill();
                });

                // The Undead state is kept in phases 0 to 2 and removed only in phase 3.
                if (phaseIndex != 3)
                    ship.Unit.Controller.SetState(UnitState2.Undead);
                else
                    ship.Unit.Controller.ResetState(UnitState2.Undead);

                // Each group holds one ability index and Run shuffles the groups, so these lists
                // set which abilities a phase uses but not their order; a phase outside 0 to 3
                // leaves the previous groups in place.
                switch (phaseIndex)
                {
                    case 0:
                        AbilityGroups = new int[][]{
                            new int[]{ 0 },
                            new int[]{ 1 },
                            new int[]{ 4 }
                        };
                        break;
                    case 1:
                        AbilityGroups = new int[][]{
                            new int[]{ 6 },
                            new int[]{ 1 },
                            new int[]{ 2 },
                            new int[]{ 4 }
                        };
                        break;
                    case 2:
                        AbilityGroups = new int[][]{
                            new int[]{ 7 },
                            new int[]{ 2 },
                            new int[]{ 3 },
                        };
                        break;
                    case 3:
                        AbilityGroups = new int[][]{
                            new int[]{ 6 },
                            new int[]{ 3 },
                            new int[]{ 8 },
                            new int[]{ 7 },
                            new int[]{ 5 },
                        };
                        break;
                }

            }

            if (currentOrgan is ManController man)
            {
                man.TurnAbilities(phaseIndex, showMessage).AndThen(() =>
                {
                    currentRun = null;
                    promise.Fulfill();
                });
                if (phaseIndex != 3)
                    man.Unit.Controller.SetState(UnitState2.Undead);
                else
                    man.Unit.Controller.ResetState(UnitState2.Undead);

                switch (phaseIndex)
                {
                    case 0:
                        AbilityGroups = new int[][]{
                            new int[]{ 9 },
                            new int[]{ 10 },
                            new int[]{ 13 }
                        };
                        break;
                    case 1:
                        AbilityGroups = new int[][]{
                            new int[]{ 17 },
                            new int[]{ 11 },
                            new int[]{ 13 }
                        };
                        break;
                    case 2:
                        AbilityGroups = new int[][]{
                            new int[]{ 12 },
                            new int[]{ 17 },
                            new int[]{ 14 },
                        };
                        break;
                    case 3:
                        AbilityGroups = new int[][]{
                            new int[]{ 17 },
                            new int[]{ 15 },
                            new int[]{ 16 }
                        };

                        break;
                }
            }



            return promise;
        }


        public Rect MoveSpaceInWorld()
        {
            var area = MoveSpace;
            // Same mapping as in Run: the position moves to world space and the size stays in
            // local units.
            area.position = transform.localToWorldMatrix.MultiplyPoint3x4(MoveSpace.position);
            return area;
        }
        void OnDrawGizmosSelected()
        {
            // Because the full matrix is applied, the gizmo box and points are drawn with the
            // transform's scale and rotation, unlike the area used in Run; Points are given in
            // local space.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            if (Points != null)
                foreach (var point in Points)
                {
                    Gizmos.DrawSphere(point, 1);
                }
        }
        public Vector2[] Points;
        private void ClearCurrentRun()
        {
            currentRun = null;
        }

        protected override void HandleDeath(Unit2 killer)
        {
            base.HandleDeath(killer);
        }

        protected override bool TryHandleDrop(Vector2 position, Vector3 direction)
        {
            // The weapon drops only if the pool reports it as unlocked, and the return value says
            // whether a drop was made.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10095 }).Length != 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10095, 1, 3, position, direction);
                return true;
            }
            return false;
        }
    }
}

/*
 * Runs a boss fight in Unity: the boss wakes up, then repeatedly wanders and bounces around a
 * rectangle while an ability loop runs, changing its ability set and invulnerability by phase.
 * Update starts one Run at a time and keeps its promise in runPromise; clearing that field,
 * whether the run finishes, fails or the abilities switch, lets the next frame start a fresh Run.
 * Small context classes hold the state that each promise callback needs. Testphase maps remaining
 * HP to a phase, and TurnAbilities rebuilds the ability groups for a phase. On death the camera
 * pans to the body and later follows its earlier target again.
 */
#region

using System;
using Promises;
using Utils;
using UnityEngine;

#endregion

namespace Rebellion
{
public class SpiderManBoss : BossController
{
    /// <summary>
    /// Wander bounds, drawn by the gizmo in this object's local space; MoveAndBounce tests the
    /// body's local position against it.
    /// </summary>
    public Rect MoveSpace;

    public override Health2 Stats => Health.UnitData;
    [HideInInspector] public HealthCmp Health;

    private IPromise2 runPromise;
    private PositionBasedDynamics.Solver3dWorld ur;
    private int phase;
    /// <summary>
    /// Descending HP fractions that separate phases 0 to 3.
    /// </summary>
    private float[] phaseThresholds = new float[] {0.83333f, 0.66666f, 0.33333f};

    public PositionBasedDynamics.Solver3dWorld PhysicsWorld
    {
        get { return ur; }
        private set { ur = value; }
    }


    public int Phase
    {
        get { return phase; }
        private set { phase = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Only one organ, the body; every Organs[0] cast below assumes it is a SpiderManBossBody.
        Organs = new AbstractBossOrganController[1];
        Organs[0] = GetComponentInChildren<SpiderManBossBody>();

        // Four single-entry groups, each holding 0, until Wakeup calls TurnAbilities(0) and
        // replaces them.
        AbilityGroups = new int[4][];
        for (int i = 0; i < 4; i++)
        {
            AbilityGroups[i] = new int[1];
        }

        Health = GetComponent<HealthCmp>();

        PhysicsWorld = GetComponentInChildren<PositionBasedDynamics.Solver3dWorld>();

        AbilityCooldown = 0f;
        WakeupDelay = 3f;
    }

    protected override void Start()
    {
        base.Start();
    }

    void OnDrawGizmosSelected()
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

    public override IPromise2 Wakeup()
    {
        var wakeup = new WakeupContext();
        wakeup.Boss = this;
        Debug.Log("wake up");
        wakeup.Promise = new Promise();
        // Passing false for force hands phase 0 to the body without forcing the switch, and also
        // makes the boss undead.
        TurnAbilities(0, false);
        (Organs[0] as SpiderManBossBody).WakeUp().Then(wakeup.SetAwake);

        return wakeup.Promise;
    }

    void Update()
    {
        if (Dead || !IsAwake)
        {
            return;
        }

        // Only one run is in flight; the continuation clears the field so the next frame starts
        // another run.
        if (runPromise == null)
        {
            runPromise = Run();
            runPromise.Then(() => { runPromise = null; });
        }
    }

    public IPromise2 Run()
    {
        var run = new RunContext();
        run.Boss = this;

        // The group order is shuffled at the start of each run, so a run may take the groups in
        // any order.
        RandomHelper.Shuffle<int[]>(AbilityGroups);
        run.Promise = new Promise();

        run.BossBody = Organs[0] as SpiderManBossBody;
        run.Model = run.BossBody.GetComponent<ModelCmp>();
        run.Direction = Vector2.zero;
        // The three wandering delegates each return false, and OnAbilityResult settles this run's
        // promise.
        ExecuteAbilityLoop(
            0,
            AbilityCooldown, WakeupDelay,
            new ConditionDelegate(run.StartWandering),
            new ConditionDelegate(run.MoveAndBounce),
            new ConditionDelegate(run.EnterIdle),
            run.OnAbilityResult
        );
        return run.Promise;
    }


    // 残りHPの割合の制限に応じて切り替える
    public bool Testphase()
    {
        // ターン制限値の確認
        var currentPhase = (float) Health.UnitData.Current / Health.UnitData.Max;

        // Example: Max 600, Current 450 gives 0.75, so checkvalue is 1; with Phase 0, Current
        // becomes (int)(600 * 0.83333) = 499 and Phase becomes 1.
        int checkvalue;
        // 今のHPがフェーズの制限値より大きいかチェックする
        if (currentPhase > phaseThresholds[0])
        {
            checkvalue = 0;
        }
        else if (currentPhase > phaseThresholds[1])
        {
            checkvalue = 1;
        }
        else if (currentPhase > phaseThresholds[2])
        {
            checkvalue = 2;
        }
        else
        {
            checkvalue = 3;
        }

        // もし次の段階に行かない場合はそのままにして終了
        if (checkvalue == Phase)
        {
            // No change while HP stays in the band of the current phase.
            return false;
        }

        // 現在のHPをフェーズの制限値に合わせる。
        Health.UnitData.Current = (int) (Health.UnitData.Max * phaseThresholds[Phase]);

        // Phase moves up by exactly one per call, even when HP has dropped past several
        // thresholds.
        Phase++;

        return true;
    }

    public IPromise2 TurnAbilities(int phase, bool force = true)
    {
        var turn = new TurnAbilitiesContext();
        turn.Boss = this;
        turn.Promise = new Promise();

        // ちゃんと出来るかわからないが、玉出し状態に入ったら無敵を解除する。

        if (phase != 3)
        {
            // Phases 0 to 2 keep the boss undead; only phase 3 clears that state.
            Unit.Controller.SetState(UnitState2.Undead);
        }
        else
        {
            Unit.Controller.ResetState(UnitState2.Undead);
        }

        // Current ability use stops before the body switches and the groups are replaced.
        StopUseAbilityByOrder();

        (Organs[0] as SpiderManBossBody).TurnAbilities(phase, force).Then(turn.OnAbilitiesTurned);

        switch (phase)
        {
            case 0:
                AbilityGroups = new int[3][];
                AbilityGroups[0] = new int[1];
                AbilityGroups[1] = new int[] {4};
                AbilityGroups[2] = new int[] {2};
                break;
            case 1:
                AbilityGroups = new int[4][];
                AbilityGroups[0] = new int[1];
                AbilityGroups[1] = new int[] {4};
                AbilityGroups[2] = new int[] {2};
                AbilityGroups[3] = new int[] {3};
                break;
            case 2:
                // Cooldown and wakeup delay are set only in phases 2 and 3, so phases 0 and 1 keep
                // the values from Awake.
                AbilityCooldown = 0f;
                WakeupDelay = 1f;

                AbilityGroups = new int[4][];
                AbilityGroups[0] = new int[1];
                AbilityGroups[1] = new int[] {2};
                AbilityGroups[2] = new int[] {3};
                AbilityGroups[3] = new int[] {5};
                break;
            case 3:
                AbilityCooldown = 0f;
                WakeupDelay = 0.5f;

                AbilityGroups = new int[5][];
                AbilityGroups[0] = new int[] {1};
                AbilityGroups[1] = new int[1];
                AbilityGroups[2] = new int[] {5};
                AbilityGroups[3] = new int[] {6};
                AbilityGroups[4] = new int[] {4};
                break;
        }

        return turn.Promise;
    }

    protected override void HandleDeath(Unit2 source)
    {
        var death = new DeathContext();
        death.Boss = this;
        base.HandleDeath(source);

        foreach (var v in Organs)
        {
            // Every organ dies along with the boss.
            v.Die2.Die(null, null, true);
        }

        death.Camera = CameraController.Instance;
        // The follow target is saved so RestoreCameraTarget can bring it back after the death pan.
        death.CameraTarget = death.Camera.FollowTarget;
        death.Camera.FollowTarget = null;
        death.Camera.MoveToLookAt(OriginPosition(), 1f).Then(death.StartDeathDelay);
    }

    protected override bool TryHandleDrop(Vector2 position, Vector3 offset)
    {
        // A drop happens only when the pool reports this weapon as unlocked; otherwise false goes
        // back to the base class.
        if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] {10108}).Length != 0)
        {
            MapSystem.Instance2.DropItemManager.DropWeapon(10108, 1, 3, position, offset);
            return true;
        }

        return false;
    }

    private sealed class WakeupContext
    {
        public SpiderManBoss Boss;
        public Promise Promise;

        internal void SetAwake()
        {
            Boss.IsAwake = true;
            Promise.Resolve();
        }
    }

    private sealed class RunContext
    {
        public SpiderManBoss Boss;
        public Vector2 Direction;
        public SpiderManBossBody BossBody;
        public ModelCmp Model;
        public Promise Promise;

        internal bool StartWandering()
        {
            // Random.Range(-1, 1) > 0 aims at the player about half the time if one exists;
            // otherwise a random angle in [0, 2π) is used.
            if (UnityEngine.Random.Range(-1f, 1f) > 0f && Boss.PlayerUnit != null)
            {
                Direction = ((Vector2) (Boss.PlayerUnit.transform.position - BossBody.transform.position)).normalized;
            }
            else
            {
                Direction = GeometryUtils.RadianToVector2(UnityEngine.Random.Range(0f, Mathf.PI * 2f));
            }

            BossBody.Move(Direction, 0.7f, true);
            return false;
        }

        internal bool MoveAndBounce()
        {
            // Looks ahead one frame of movement plus the model's width, so the body turns before
            // its edge leaves MoveSpace.
            Vector2 next = (Vector2) BossBody.transform.localPosition +
                           Direction * (BossBody.MovementSpeed * 0.7f * Time.deltaTime + Model.RootBounds.size.x);
            if (!Boss.MoveSpace.Contains(next))
            {
                // The integer overload of Random.Range excludes its maximum, so the turn is 90 to
                // 134 degrees about the z axis.
                Direction = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(90, 135)) * (Vector3) Direction;
            }

            BossBody.Move(Direction, 0.7f, false);
            return false;
        }

        internal bool EnterIdle()
        {
            BossBody.Idle(true);
            return false;
        }

        internal void OnAbilityResult(bool success)
        {
            if (success)
            {
                Promise.Resolve();
                return;
            }

            // Clearing runPromise on failure lets Update start a new run on the next awake frame.
            Boss.runPromise = null;
            Promise.Reject(new Exception("ability faield!"));
        }
    }

    private sealed class TurnAbilitiesContext
    {
        public SpiderManBoss Boss;
        public Promise Promise;

        internal void OnAbilitiesTurned()
        {
            // A phase switch drops the current run, so the next Update starts one with the new
            // ability groups.
            Boss.runPromise = null;
            Promise.Resolve();
        }
    }

    private sealed class DeathContext
    {
        public SpiderManBoss Boss;
        public Transform CameraTarget;
        public CameraController Camera;
        public Action RestoreCallback;

        internal void StartDeathDelay()
        {
            // The restore delegate is created once and cached in RestoreCallback, then runs one
            // second after the camera pan ends.
            Boss.StartCoroutine(CoroutineExtensions.YieldDelay(Boss, 1f,
                RestoreCallback ?? (RestoreCallback = RestoreCameraTarget)));
        }

        internal void RestoreCameraTarget()
        {
            // The camera is left alone if there was no follow target when the boss died.
            if (CameraTarget != null)
            {
                Camera.FollowTarget = CameraTarget;
            }
        }
    }
}
}

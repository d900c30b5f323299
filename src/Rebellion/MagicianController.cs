/*
 * Runs a boss with a single body organ. Wakeup shakes the camera, plays a sound and wakes the
 * body, and the boss is marked awake when the body's promise resolves. Once the boss is awake,
 * Update starts the next queued ability whenever the body is inactive, no phase switch is under
 * way and no ability is pending. The queue is refilled with a shuffled round of the current
 * phase's set. SetPhase only moves forward one phase at a time, and it blocks new abilities until
 * the body's PlayWudi callback. Run is a separate wander loop kept inside MoveSpace, and
 * HandleDeath swings the camera to the boss before giving it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Promises;
using Rebellion.AssetBundles;
using Utils;
using DG.Tweening;

namespace Rebellion
{
    /// <summary>
    /// 任务boss：幻术者
    /// </summary>
    [RequireComponent(typeof(HealthCmp))]
    public class MagicianController : BossController
    {
        /// <summary>
        /// Wander area in this boss's local space, as the gizmo draws it. Run tests the body's
        /// localPosition against it, and GetMoveSpaceInWorld shifts it by the boss position.
        /// </summary>
        public Rect MoveSpace;
        public Vector2 position1;
        public Vector2 position2;
        public Vector2 position3;
        public Vector2 position4;
        public Vector2 position5;
        [HideInInspector]
        public HealthCmp Health;
        IPromise2 startAbilityPromise;
        bool isWakingup;
        /// <summary>
        /// Non-null while an ability is running, which stops Update from starting another.
        /// </summary>
        IPromise2 currentAbility;
        bool isSwitchingPhase;
        public override Health2 Stats { get { return Health.UnitData; } }
        private int[] openingAbilities = new int[] { 0, 1, 2 };
        private int[] phase1Abilities = new int[] { 0, 1, 2, 3 };
        /// <summary>
        /// Phase 2 drops abilities 1–3 and adds 4 and 5.
        /// </summary>
        private int[] phase2Abilities = new int[] { 0, 4, 5 };
        public int phase = 0;
        public bool IsCasting { get { return isWakingup; } }
        /// <summary>
        /// Each refill adds one shuffled round, so every id in the set is used once before any
        /// repeats.
        /// </summary>
        private Queue<int> abilities = new Queue<int>();
        public override Vector3 OriginPosition()
        {
            return Organs[0].transform.position;
        }

        public override IPromise2 Wakeup()
        {
            var promise = new Promise();

            CameraController.Instance.Shake(0.2f, 0, 30, 2, CameraController.ShakeType.Displace);

            Singleton<SoundManager>.Instance.PlaySound(51001, false);

            // Organs[0] is set to the child MagicianBodyController in Awake.
            var bodyController = Organs[0] as MagicianBodyController;
            bodyController.Wakeup().Then(() =>
            {
                IsAwake = true;
                promise.Resolve();
            });

            // Undead is set right away, before the body finishes waking.
            Unit.Controller.SetState(UnitState2.Undead);

            return promise;
        }

        protected override void Awake()
        {
            base.Awake();
            // Replaces the organ list with the one child body. It also sets three single-ability
            // groups with no cooldown or wake delay, which Run's ability loop uses.
            Organs = new AbstractBossOrganController[1];
            Organs[0] = this.GetComponentInChildren<MagicianBodyController>();
            AbilityGroups = new int[3][];
            AbilityGroups[0] = new int[] { 0 };
            AbilityGroups[1] = new int[] { 1 };
            AbilityGroups[2] = new int[] { 2 };
            AbilityCooldown = 0f;
            WakeupDelay = 0f;
            Health = GetComponent<HealthCmp>();
        }

        private void FillInNextAbilities(Queue<int> abilities)
        {
            // A phase outside 0–2 adds nothing, so the queue stays empty.
            switch (phase)
            {
                case 0:
                    RandomHelper.Shuffle(openingAbilities);
                    foreach (var id in openingAbilities)
                    {
                        abilities.Enqueue(id);
                    }
                    break;
                case 1:
                    RandomHelper.Shuffle(phase1Abilities);
                    foreach (var id in phase1Abilities)
                    {
                        abilities.Enqueue(id);
                    }
                    break;
                case 2:
                    RandomHelper.Shuffle(phase2Abilities);
                    foreach (var id in phase2Abilities)
                    {
                        abilities.Enqueue(id);
                    }
                    break;
                default:
                    break;
            }
        }

        private void Update()
        {
            if (Dead || !IsAwake)
            {
                return;
            }

            // New abilities wait for three things: the body's unit is inactive, no phase switch is
            // running, and the last ability's promise has settled.
            if (!OrganList[0].Unit.Controller.Data.IsActive && !isSwitchingPhase && currentAbility == null)
            {
                if (abilities.Count == 0)
                {
                    FillInNextAbilities(abilities);
                }
                int ability = abilities.Dequeue();
                currentAbility = OrganList[0].UseAbility(ability);
                // Clears currentAbility when the promise settles, so the next frame can start
                // another ability.
                currentAbility.Then(OnCurrentAbilityDone);
            }

        }

        void OnCurrentAbilityDone()
        {
            currentAbility = null;
        }

        public IPromise2 Run()
        {
            var promise = new Promise();

            // Randomizes the order of the ability groups for this run of the loop.
            RandomHelper.Shuffle(AbilityGroups);

            var bodyController = Organs[0] as MagicianBodyController;
            var modelCmp = bodyController.GetComponent<ModelCmp>();

            var targetDir = Vector2.zero;

            // The first callback picks a heading and starts a move at 0.7 speed, the second keeps
            // steering, and the third idles the body. The loop's result resolves or rejects the
            // returned promise.
            ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay, () =>
            {
                // About half the time, and only if a player unit exists, the heading points at the
                // player. Otherwise it is a random angle.
                if (UnityEngine.Random.Range(-1f, 1f) > 0 && PlayerUnit)
                {
                    targetDir = ((Vector2)(PlayerUnit.transform.position - bodyController.transform.position)).normalized;
                }
                else
                {
                    targetDir = GeometryUtils.RadianToVector2(UnityEngine.Random.Range(0, 2 * Mathf.PI));
                }

                bodyController.Move(targetDir, 0.7f, true);
                return false;
            }, () =>
            {
                // Looks ahead by one frame of movement at the 0.7 factor plus the body's width.
                // Example: speed 2, deltaTime 0.02 and width 1 give a point 1.028 units ahead.
                var dest = (Vector2)bodyController.transform.localPosition + targetDir * (bodyController.MovementSpeed * 0.7f * Time.deltaTime + modelCmp.RootBounds.size.x);

                if (!MoveSpace.Contains(dest))
                {
                    // Turns the heading 90–134 degrees counterclockwise (the integer Range
                    // excludes 135) when the look-ahead point leaves MoveSpace.
                    targetDir = Quaternion.Euler(0, 0, UnityEngine.Random.Range(90, 135)) * targetDir;
                }

                bodyController.Move(targetDir, 0.7f, false);

                return false;
            }, () =>
            {
                bodyController.Idle(true);
                return false;
            }, result =>
            {
                if (result)
                {
                    promise.Resolve();
                }
                else
                {
                    promise.Reject(new Exception("ability faield!"));
                }
            });

            return promise;
        }
        private void OnDrawGizmosSelected()
        {
            // Draws in the boss's local space, so MoveSpace and the marker points appear where
            // they are defined.
            Gizmos.matrix = this.transform.localToWorldMatrix;
            Gizmos.color = Color.green;

            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawSphere(position1, 0.1f);
            Gizmos.DrawSphere(position2, 0.1f);
            Gizmos.DrawSphere(position3, 0.1f);
            Gizmos.DrawSphere(position4, 0.1f);
            Gizmos.DrawSphere(position5, 0.1f);
        }

        public Rect GetMoveSpaceInWorld()
        {
            var r = MoveSpace;
            // Only translates. Rotation and scale of the boss are not applied.
            r.position += (Vector2)transform.position;
            return r;
        }

        /// <summary>
        /// Kills every organ, moves the camera to the boss, idles the body, and stops tweens and
        /// coroutines on every organ.
        /// </summary>
        protected override void HandleDeath(Unit2 unit)
        {
            base.HandleDeath(unit);
            foreach (var organ in Organs)
            {
                organ.Die2.Die(null, null, true);
            }

            //镜头对准boss
            var cameraController = CameraController.Instance;

            // The follow target is saved and cleared so following does not fight MoveToLookAt. It
            // is restored 1 s after the camera arrives, unless it was null.
            var camTarget = cameraController.FollowTarget;
            cameraController.FollowTarget = null;
            cameraController.MoveToLookAt(OriginPosition(), 1).Then(() =>
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, 1,
                  () =>
                  {
                      if (camTarget != null)
                      {
                          cameraController.FollowTarget = camTarget;
                      }
                  }));
            });

            var bodyController = Organs[0] as MagicianBodyController;
            bodyController.Idle(true);

            foreach (var organ in Organs)
            {
                organ.transform.DOKill();
                organ.StopAllCoroutines();
            }

        }

        #region boss phase and phase switch

        public void SetPhase(int phase)
        {
            // Only the next phase is accepted. Example: from phase 0, SetPhase(2) is ignored, and
            // so is a repeat of the current phase.
            if (phase != this.phase && phase == this.phase + 1)
            {
                isSwitchingPhase = true;

                var bodyController = Organs[0] as MagicianBodyController;
                bodyController.Invincible(true);
                bodyController.Stop();
                // Drops the pending ability and the queued round so the new phase starts with a
                // fresh shuffle.
                currentAbility = null;

                abilities.Clear();

                this.phase = phase;

                // Undead is kept through the phases below 2 and removed on entering phase 2.
                if (this.phase != 2)
                {
                    Unit.Controller.SetState(UnitState2.Undead);
                }
                else
                {
                    Unit.Controller.ResetState(UnitState2.Undead);
                }

                // Update keeps starting no abilities until this callback clears isSwitchingPhase.
                bodyController.PlayWudi(() =>
                {
                    isSwitchingPhase = false;
                });

                StartCoroutine(AfterPhaseSwitch(bodyController));
            }
        }

        /// <summary>
        /// Invincibility ends 4 s after the switch, whether or not PlayWudi has finished.
        /// </summary>
        IEnumerator AfterPhaseSwitch(MagicianBodyController bodyController)
        {
            yield return new WaitForSeconds(4);
            bodyController.Invincible(false);
        }

        #endregion

        /// <summary>
        /// Drops weapon 10104 only if the NPC choice pool reports it unlocked, and returns true to
        /// signal the drop was handled.
        /// </summary>
        protected override bool TryHandleDrop(Vector2 position, Vector3 direction)
        {
            var unlocked = Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10104 });
            if (unlocked.Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10104, 1, 3, position, direction);
                return true;
            }
            return false;
        }
    }
}

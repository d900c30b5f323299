/*
 * Runs a spider-queen boss built around one body organ: it wakes the body, then drives it through
 * shuffled rounds of ability ids chosen by the current phase. Update is the main loop. Once the
 * boss is awake and alive, it starts the next queued ability only when the body is inactive, no
 * phase change is running and no ability promise is pending. SetPhase, Angry and Clam change that
 * loop from outside. HandleDeath kills every organ and briefly swings the camera to the body. Run
 * is a separate movement loop that wanders inside MoveSpace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PositionBasedDynamics;
using Promises;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Rebellion
{
    [RequireComponent(typeof(HealthCmp))]
    public class SpiderQueenController : BossController
    {
        /// <summary>
        /// Local-space rectangle the body may wander in during Run; GetMoveSpaceInWorld shifts it
        /// by this transform's position.
        /// </summary>
        public Rect MoveSpace;
        /// <summary>
        /// Within this class, these points and path1 are only drawn as gizmos.
        /// </summary>
        public Vector2 position1;
        public Vector2 position2;
        public Vector2 position3;
        public Vector2 position4;
        public Vector2 position5;
        public Vector2[] path1;
        [HideInInspector]
        public HealthCmp Health;

        public override Health2 Stats
        {
            get { return Health.UnitData; }
        }

        /// <summary>
        /// Cleared by Angry and Clam after StopUseAbilityByOrder.
        /// </summary>
        IPromise2 abilityOrderPromise;
        bool isAngry;
        public bool IsAngry
        {
            get { return isAngry; }
        }

        /// <summary>
        /// Each phase array is shuffled in place on every refill, so a round uses each listed
        /// ability exactly once, in a new order.
        /// </summary>
        int[] phase0Abilities = new int[]
        {
            0,
            1,
            2
        };

        int[] phase1Abilities = new int[]
        {
            0,
            1,
            2,
            3
        };

        int[] phase2Abilities = new int[]
        {
            3,
            4,
            6,
            2,
            7,
            8
        };

        int[] phase3Abilities = new int[]
        {
            3,
            6,
            5,
            4,
            7
        };

        /// <summary>
        /// Expected to run from 0 to 3. CheckAbilityOrder only fills the queue for these four
        /// values.
        /// </summary>
        public int phase;
        Queue<int> abilityQueue = new Queue<int>();
        PositionBasedDynamics.Solver3dWorld solver;

        public PositionBasedDynamics.Solver3dWorld Solver
        {
            get => solver;
            private set { solver = value; }
        }

        public override Vector3 OriginPosition()
        {
            return Organs[0].transform.position;
        }

        public override IPromise2 Wakeup()
        {
            Promise promise = new Promise();
            CameraController.Instance.Shake(0.2f, 0f, 30f, 2f, CameraController.ShakeType.Displace);
            (Organs[0] as SpiderQueenBodyController).Wakeup().Then(() =>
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
            // The boss has a single organ, the child body, and OriginPosition, Wakeup and the
            // phase code all reach it through index 0.
            Organs = new AbstractBossOrganController[1];
            Organs[0] = this.GetComponentInChildren<SpiderQueenBodyController>();
            // Two groups holding ids {0} and {1}. Run shuffles their order.
            AbilityGroups = new int[2][];
            AbilityGroups[0] = new int[1];
            AbilityGroups[1] = new int[]
            {
                1
            };
            AbilityCooldown = 0;
            WakeupDelay = 0;
            Health = GetComponent<HealthCmp>();
            Solver = GetComponentInChildren<Solver3dWorld>();
        }

        /// <summary>
        /// Appends one shuffled round for the current phase. For example, phase 1 adds 0, 1, 2 and
        /// 3 in some order.
        /// </summary>
        void CheckAbilityOrder(Queue<int> queue)
        {
            if (this.phase == 0)
            {
                RandomHelper.Shuffle<int>(this.phase0Abilities);
                for (int i = 0; i < this.phase0Abilities.Length; i++)
                {
                    queue.Enqueue(this.phase0Abilities[i]);
                }

                return;
            }

            if (this.phase == 1)
            {
                RandomHelper.Shuffle<int>(this.phase1Abilities);
                for (int i = 0; i < this.phase1Abilities.Length; i++)
                {
                    queue.Enqueue(this.phase1Abilities[i]);
                }

                return;
            }

            if (this.phase == 2)
            {
                RandomHelper.Shuffle<int>(this.phase2Abilities);
                for (int i = 0; i < this.phase2Abilities.Length; i++)
                {
                    queue.Enqueue(this.phase2Abilities[i]);
                }

                return;
            }

            if (this.phase == 3)
            {
                RandomHelper.Shuffle<int>(this.phase3Abilities);
                for (int i = 0; i < this.phase3Abilities.Length; i++)
                {
                    queue.Enqueue(this.phase3Abilities[i]);
                }
            }
        }

        void Update()
        {
            // Nothing starts before Wakeup's promise has set IsAwake.
            if (Dead || this.IsAwake == false) return;
            if (OrganList[0].Unit.Controller.Data.IsActive == false && isChangingPhase == false &&
                currentAbility == null)
            {
                // Refills only when the round is used up, so a full round plays out before any
                // reshuffle.
                if (this.abilityQueue.Count == 0)
                {
                    CheckAbilityOrder(this.abilityQueue);
                }

                var i = this.abilityQueue.Dequeue();
                this.currentAbility = this.OrganList[0].UseAbility(i);
                // Clearing currentAbility on completion is what lets the next Update pick another
                // ability.
                this.currentAbility.Then(OnUseAbilityEnd);
            }
        }

        bool isChangingPhase;
        IPromise2 currentAbility;

        void OnUseAbilityEnd()
        {
            this.currentAbility = null;
        }

        /// <summary>
        /// The three callbacks passed to ExecuteAbilityLoop all return false. The last callback
        /// resolves the returned promise on true and rejects it otherwise.
        /// </summary>
        public IPromise2 Run()
        {
            Promise promise = new Promise();
            RandomHelper.Shuffle<int[]>(AbilityGroups);
            var body = this.Organs[0] as SpiderQueenBodyController;
            var model = body.GetComponent<ModelCmp>();
            Vector2 dir = new Vector2();
            this.ExecuteAbilityLoop(0, AbilityCooldown, WakeupDelay,
                () =>
                {
                    // About half the time, and only if a player unit exists, the body heads toward
                    // the player. Otherwise it heads along a random angle in [0, 2π).
                    if (Random.Range(-1f, 1f) > 0f && PlayerUnit)
                    {
                        dir = PlayerUnit.transform.position - body.transform.position;
                    }
                    else
                    {
                        dir = GeometryUtils.RadianToVector2(Random.Range(0, Mathf.PI * 2f));
                    }

                    body.Move(dir, 0.7f);
                    return false;
                }, () =>
                {
                    // Looks ahead by this frame's step plus the model's width, so the turn happens
                    // before the body's edge crosses the boundary.
                    var nextPos = body.transform.localPosition +
                                  (Vector3)dir * (body.MovementSpeed * 0.7f * Time.deltaTime + model.RootBounds.size.x);
                    if (MoveSpace.Contains(nextPos) == false)
                    {
                        // Integer Random.Range excludes its max, so the turn is 90 to 134 degrees
                        // counter-clockwise. For example, (1,0) turned 90 becomes (0,1).
                        dir = Quaternion.Euler(0, 0, Random.Range(90, 135)) * dir;
                    }

                    body.Move(dir, 0.7f, false);
                    return false;
                }, () =>
                {
                    body.Idle();

                    return false;
                }
                , (b) =>
                {
                    if (b) promise.Resolve();
                    else promise.Reject(new System.Exception($"ability faield!"));
                });
            return promise;
        }

        void OnDrawGizmosSelected()
        {
            // Draws in local space, which matches MoveSpace and the position fields being local
            // offsets.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(MoveSpace.center, MoveSpace.size);
            Gizmos.DrawSphere(position1, 0.1f);
            Gizmos.DrawSphere(position2, 0.1f);
            Gizmos.DrawSphere(position3, 0.1f);
            Gizmos.DrawSphere(position4, 0.1f);
            Gizmos.DrawSphere(position5, 0.1f);
            for (var i = 0; i < path1.Length; i++)
            {
                Gizmos.DrawSphere(path1[i], 0.12f);
            }
        }

        public Rect GetMoveSpaceInWorld()
        {
            var ret = MoveSpace;
            ret.position += (Vector2)transform.position;
            return ret;
        }

        /// <summary>
        /// The camera restore is a coroutine on this object, not on an organ, so stopping the
        /// organs' coroutines below does not cancel it.
        /// </summary>
        protected override void HandleDeath(Unit2 unit)
        {
            base.HandleDeath(unit);
            Debug.LogError("蜘蛛女王死亡");
            foreach (var organ in Organs)
            {
                organ.Die2.Die();
            }

            var cam = CameraController.Instance;
            var oldLookAt = cam.FollowTarget;
            cam.FollowTarget = null;
            // Pans to the body over 1 second, waits 1 more second, then restores the old follow
            // target if there was one.
            cam.MoveToLookAt(OriginPosition(), 1f).Then(() =>
            {
                this.StartCoroutine(CoroutineExtensions.YieldDelay(this, 1f, () =>
                {
                    if (oldLookAt != null)
                    {
                        cam.FollowTarget = oldLookAt;
                    }
                }));
            });

            foreach (var organ in Organs)
            {
                organ.transform.DOKill();
                organ.StopAllCoroutines();
            }
        }

        /// <summary>
        /// Same as Clam except that the wakeup delay is also 0 and the boss is marked angry.
        /// </summary>
        public void Angry()
        {
            StopUseAbilityByOrder();
            abilityOrderPromise = null;
            foreach (var organ in Organs)
            {
                organ.transform.DOKill();
                organ.StopAllCoroutines();
            }

            (Organs[0] as SpiderQueenBodyController).Idle();
            AbilityCooldown = WakeupDelay = 0;
            isAngry = true;
        }

        public void SetPhase(int newPhase)
        {
            // Only an advance of exactly one step is accepted. From phase 1, SetPhase(2) runs, but
            // SetPhase(1) and SetPhase(3) are ignored.
            if (newPhase == phase || newPhase != phase + 1) return;

            isChangingPhase = true;
            var body = Organs[0] as SpiderQueenBodyController;
            body.Invincible(true);
            body.Stop();
            // Drops the rest of the old round and releases the current ability, so Update refills
            // from the new phase's list.
            this.abilityQueue.Clear();
            this.currentAbility = null;
            phase = newPhase;
            // The Undead state is removed only on entering phase 3. Every earlier phase sets it.
            if (phase == 3)
            {
                Unit.Controller.ResetState(UnitState2.Undead);
            }
            else
            {
                Unit.Controller.SetState(UnitState2.Undead);
            }

            // Abilities stay blocked until this callback runs. Invincibility is lifted separately,
            // by the timer below.
            body.PlayWudi(() => { this.isChangingPhase = false; });

            IEnumerator DelayCancelInvincible()
            {
                yield return new WaitForSeconds(4f);
                body.Invincible(false);
            }

            StartCoroutine(DelayCancelInvincible());
        }

        public void Clam()
        {
            StopUseAbilityByOrder();
            abilityOrderPromise = null;
            foreach (var organ in Organs)
            {
                organ.transform.DOKill();
                organ.StopAllCoroutines();
            }

            (Organs[0] as SpiderQueenBodyController).Idle();
            AbilityCooldown = 0;
            // Unlike Angry, this leaves a 1 second wakeup delay.
            WakeupDelay = 1;
            isAngry = false;
        }

        protected override bool TryHandleDrop(Vector2 position, Vector3 direction)
        {
            // Drops that weapon id only if the filter keeps it, and reports whether a drop
            // happened.
            if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[] { 10137 }).Length > 0)
            {
                MapSystem.Instance2.DropItemManager.DropWeapon(10137, 1, 3, position, direction);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Plain integer x/y pair.
    /// </summary>
    internal struct GridPoint
    {
        public int x;
        public int y;

        public GridPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

/*
 * Drives the body organ of a stone-statue boss. Each AbilityN method starts one attack and returns
 * a promise that the caller waits on; the attacks are built from Spine animations, DOTween tweens
 * and delayed coroutines. The attacks are a sweeping or fixed mouth laser, aimed danmaku volleys,
 * and walls of downward-moving bullets laid on a 22-column grid in front of the body, where GetPos
 * turns a (column, row) cell into world space. The wall builders share leftBulletHole and
 * holeOrder across calls, so each new wall's gaps are chosen relative to the previous wall's.
 * OnTakeDamage writes damage into the boss controller's health and clamps it at phase thresholds,
 * and OnOrganDeath tears the attacks down and switches to the broken look.
 */
using DG.Tweening;
using Rebellion.Danmaku;
using Promises;
using Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class StoneStatueBodyController : BossOrganController
    {
        /// <summary>
        /// Number of grid columns a wall spans: columns 0 to 21 start 10.5 units left of the body
        /// and are 1 unit apart.
        /// </summary>
        private const int BULLETNUMO = 22;
        private int mLastBulletLeft = -1;
        private int lastBulletRight = -30;
        /// <summary>
        /// Laser child found in Awake and restarted by every laser attack; StartLife begins a run
        /// whose length the attacks read from its LifeTimeCmp.Life.
        /// </summary>
        private LaserBulletCmp mLaser;
        public GameObject _deathAnimationPrefab;
        /// <summary>
        /// Sweep direction toggle: zero sweeps from the right start angle and any other value from
        /// the left. Each sweep flips it with a bitwise complement.
        /// </summary>
        private FacingDirection mLaserState;
        /// <summary>
        /// Maps a weighted-pick index to a piece width. With the weights 50, 40, 5, 5 used below,
        /// width 3 comes up half the time, width 2 at 40 percent, and widths 1 and 4 at 5 percent
        /// each.
        /// </summary>
        private int[] leftBulletPriority = { 3, 2, 1, 4 };
        /// <summary>
        /// Sorted hole columns of the last wall built. ArrangeAndShoot and Create1AndShoot both
        /// read and rewrite it, so consecutive walls can keep a hole near the previous one.
        /// </summary>
        private List<int> leftBulletHole = new List<int>();
        /// <summary>
        /// Permutation of columns 0 to 21, built on first use and reshuffled in place at the start
        /// of every wall.
        /// </summary>
        private int[] holeOrder;
        private GameObject Pass;
        private GameObject NormalCollider;
        private GameObject BrokenCollider;
        private StoneStatueController mStoneStatueController;
        /// <summary>
        /// The setter casts with as, so a controller of any other type is stored as null.
        /// </summary>
        public override BossController Boss
        {
            get
            {
                return mStoneStatueController;            }

            set
            {
                mStoneStatueController = value as StoneStatueController;
            }
        }

        /// <summary>
        /// Health is read from the owning boss, not from this organ.
        /// </summary>
        public override Health2 Stats { get { return mStoneStatueController.Stats; } }
        private GameObject MouthLight;
        private Rebellion.Danmaku.DanmakuCmp mDanmaku;

        /// <summary>
        /// Matches the six attacks Ability0 to Ability5 defined below.
        /// </summary>
        public override int AbilityCount()
        {
            return 6;
        }

        protected override void Awake()
        {
            base.Awake();
            mLaser = GetComponentInChildren<LaserBulletCmp>();
            mLaser.DiscardAfterDead = false;
            // The mouth glow stays hidden until a laser attack turns it on; the laser attacks and
            // OnOrganDeath hide it again.
            MouthLight = transform.Find("MouthLight").gameObject;
            MouthLight.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            // Loops the idle animation; PlayIdle restores it after each attack.
            SpineModel.PlayAnimation("idle", true, true);
            // Pass stays hidden until OnOrganDeath shows it, and only the intact collider is
            // active until then.
            this.Pass = transform.Find("Pass").gameObject;
            this.Pass.SetActive(false);
            var model = transform.Find("Model");
            this.NormalCollider = model.Find("Collider").gameObject;
            this.BrokenCollider = model.Find("BrokenCollider").gameObject;
            this.NormalCollider.SetActive(true);
            this.BrokenCollider.SetActive(false);
            // Contact damage of 3; the bullets and the laser set the same damage value on their
            // own components.
            DamageSource = new DamageInfo(3f, 0f, false, DamageKind.Normal, true);
            // Points the hurt component at this organ's own HealthCmp, which OnTakeDamage checks
            // for the organ's own death.
            this.HurtCmp.HealthComponent = this.GetComponent<HealthCmp>();
            this.mDanmaku = this.GetComponent<DanmakuCmp>();
        }

        /// <summary>
        /// Copies this unit's team and data onto the laser as its team and owner, and gives it
        /// damage 3.
        /// </summary>
        public void InitLaser()
        {
            mLaser.SetUnit(16000, UnitCmp.Controller.Data.Team);
            mLaser.Controller.Owner = UnitCmp.Controller.Data;
            mLaser.Damage = 3f;
        }

        /// <summary>
        /// Sweeping laser: after the wind-up animation finishes, the laser turns 100 degrees at
        /// constant speed and holds for 0.5 s, then the close animation plays and the promise
        /// resolves. With the toggle at zero it runs from -20 to -120 degrees, otherwise from -160
        /// to -60.
        /// </summary>
        public IPromise2 Ability0()
        {
            var result = new Promise();

            this.SpineModel.PlayAnimation("attack2", false, true).Then((bool complete) =>
            {
                // An interrupted wind-up returns here, so the laser never starts and the promise
                // is not resolved.
                if (!complete)
                    return;
                Singleton<SoundManager>.Instance.PlaySound(55006, true);
                this.SpineModel.PlayAnimation("attack3", true, true);

                float left = -160;
                float right = -20;

                float leftEnd = -60;
                float rightEnd = -120;

                MouthLight.SetActive(true);
                var rotate = (int)mLaserState == 0 ? right : left;
                mLaser.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotate));
                mLaser.StartLife();
                // Sweep length follows the laser's lifetime: the rotation takes Life minus 0.5 s,
                // and the 0.5 s wait after it brings the close animation to Life seconds after the
                // start. Example: a Life of 4 gives a 3.5 s sweep.
                float time = mLaser.GetComponent<LifeTimeCmp>().Life;

                var rotateEnd = (int)mLaserState == 0 ? rightEnd : leftEnd;
                Vector3 endRotation = new Vector3(0, 0, rotateEnd);
                Tweener t = mLaser.transform.DORotate(endRotation, time - 0.5f).SetEase(Ease.Linear);
                // The sequence wraps the rotation so its per-frame update can check whether the
                // boss has died.
                var seq = DOTween.Sequence();
                seq.Append(t);
                t.onComplete += () =>
                {
                    StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () =>
                    {
                        MouthLight.SetActive(false);
                        Singleton<SoundManager>.Instance.StopSfx();
                        Singleton<SoundManager>.Instance.PlayThrottled(55013, transform.position, false);
                        this.SpineModel.PlayAnimation("attack4", false, true).Then((bool done) =>
                        {
                            if (!done)
                                return;
                            PlayIdle();
                            // Resolves only once the close animation completes uninterrupted.
                            result.Resolve();
                        });
                    }));
                };

                // Killing the sequence when the boss dies stops the sweep mid-turn.
                seq.onUpdate += () =>
                {
                    if (this.Boss.Dead)
                    {
                        seq.Kill();
                        return;
                    }
                };
                // Runs right after the laser is set up, well before the sweep ends, so the next
                // cast already sees the flipped side.
                mLaserState = ~mLaserState;
            });
            return result;
        }

        /// <summary>
        /// Plays danmaku patterns 3 and 4 together and resolves on a fixed 8 s timer, regardless of
        /// how long the patterns run.
        /// </summary>
        public IPromise2 Ability1__()
        {
            var result = new Promise();

            mDanmaku.Play(3);
            mDanmaku.Play(4);
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 8f, () =>
            {
                result.Resolve();
            }));

            return result;
        }

        /// <summary>
        /// Ball slam: on the attack animation's event the ball organ is shown, both hand organs
        /// move to guard the body, and the ball drops to 5 units below the body over 1 s. On
        /// landing it shakes the camera and runs the ball's RotateShoot, then waits for both hands
        /// to return before resolving.
        /// </summary>
        public IPromise2 Ability1_()
        {
            var result = new Promise();
            SpineModel.PlayAnimationWithEvent("attack", () =>
           {
               // Organ slots used here are 3 for the ball and 1 and 2 for the hands; each as cast
               // gives null if a slot holds another type.
               var ball = Boss.Organ(3) as StoneStatueBallController;

               ball.ActiveSelf(true);
               var ballLeft = Boss.Organ(1) as StoneStatueHandController;
               var ballRight = Boss.Organ(2) as StoneStatueHandController;
               ballLeft.MoveToProtectBody();
               ballRight.MoveToProtectBody();
               var pos = new Vector3(ball.transform.position.x, transform.position.y - 5, 0);
               // Tagging the tween with this instance id lets OnOrganDeath stop it through
               // DOTween.Kill(GetInstanceID()).
               var tween = ball.transform.DOMove(pos, 1f).SetId(GetInstanceID());
               tween.onComplete += () =>
               {
                   CameraController.Instance.Shake(0.2f, 0.01f, 5, 0.15f, CameraController.ShakeType.Displace);
                   ball.RotateShoot().Then(() =>
                   {
                       // Promise.All waits for both hands, so the attack ends only when the slower
                       // one is back.
                       Promise.All(new IPromise2[] { ballLeft.MoveToOriginPosition(), ballRight.MoveToOriginPosition() }).Then(() =>
                       {
                           result.Resolve();
                       });
                   });
               };

           }, true, 1f, true).Then((complete) =>
           {
               // Idle is restored when the attack animation ends, separately from the promise,
               // which waits on the ball and the hands.
               if (!complete)
                   return;
               PlayIdle();
           });

            return result;
        }

        /// <summary>
        /// Twin-hole brick walls: six rows of 15 bullets fall one second apart, each with one hole
        /// in columns 2 to 8 and one in columns 9 to 14. The promise resolves at 7 s.
        /// </summary>
        public IPromise2 Ability1()
        {
            var result = new Promise();

            SpineModel.PlayAnimation("attack3", true, true);
            var initPos = 5;
            var initPos2 = 13;
            int[] poses = new int[7];
            int[] poses2 = new int[7];
            // Each hole position is a random walk: RandomPos moves the previous value by -3 to 2
            // (never 0), the clamp keeps it in its band, and the clamped value seeds the next
            // step. Example: 5 with an offset of -3 gives 2.
            for (int i = 0; i < 7; i++)
            {
                initPos = Mathf.Clamp(RandomPos(initPos), 2, 8);
                poses[i] = initPos;
                initPos2 = Mathf.Clamp(RandomPos(initPos2), 9, 14);
                poses2[i] = initPos2;
            }

            float[] timess = new float[] { 1, 2, 3, 4, 5, 6 };
            for (int i = 0; i < timess.Length; i++)
            {
                // The copy of i gives each delayed callback its own index; the waves use entries 1
                // to 6 of the position arrays.
                int index = i + 1;
                StartCoroutine(CoroutineExtensions.YieldDelay(this, timess[i], () =>
               {
                   DoNextBrickL(poses[index], poses2[index]);
               }));
            }

            // Fires at 7 s, after the last wall at 6 s has gone out, then restores idle.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 7, () =>
            {
                result.Resolve();
                PlayIdle();
            }));

            return result;

        }

        /// <summary>
        /// Laser sweep plus falling bullet pieces. The sweep runs as in Ability0, and at 2, 4, 6
        /// and 8 s a volley of random pieces falls from random columns 0 to 20. The promise
        /// resolves on the 8 s timer whether or not the laser has finished.
        /// </summary>
        public IPromise2 Ability2()
        {
            var result = new Promise();
            SpineModel.PlayAnimation("attack2", false, true).Then((bool complete) =>
           {
               if (!complete)
                   return;
               Singleton<SoundManager>.Instance.PlaySound(55006, true);
               this.SpineModel.PlayAnimation("attack3", true, true);

               float left = -160;
               float right = -20;

               float leftEnd = -60;
               float rightEnd = -120;

               MouthLight.SetActive(true);
               var rotate = (int)mLaserState == 0 ? right : left;
               mLaser.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotate));
               mLaser.StartLife();
               float time = mLaser.GetComponent<LifeTimeCmp>().Life;

               var rotateEnd = (int)mLaserState == 0 ? rightEnd : leftEnd;
               Vector3 endRotation = new Vector3(0, 0, rotateEnd);
               Tweener t = mLaser.transform.DORotate(endRotation, time - 0.5f).SetEase(Ease.Linear);
               var seq = DOTween.Sequence();
               seq.Append(t);
               t.onComplete += () =>
               {
                   StartCoroutine(CoroutineExtensions.YieldDelay(this, 0.5f, () =>
                   {
                       MouthLight.SetActive(false);
                       Singleton<SoundManager>.Instance.StopSfx();
                       Singleton<SoundManager>.Instance.PlayThrottled(55013, transform.position, false);
                       this.SpineModel.PlayAnimation("attack4", false, true).Then((bool done) =>
                       {
                           if (!done)
                               return;
                           PlayIdle();
                       });
                   }));
               };

               seq.onUpdate += () =>
               {
                   if (this.Boss.Dead)
                   {
                       seq.Kill();
                   }
               };
               mLaserState = ~mLaserState;
           });

            var initPos = 10;
            int[] poses = new int[7];
            for (int i = 0; i < 7; i++)
            {
                initPos = RandomPos(initPos);
                poses[i] = initPos;
            }

            // The last volley at 8 s coincides with the resolve timer below.
            float[] timess = new float[] { 2f, 4f, 6f, 8f };
            for (int i = 0; i < timess.Length; i++)
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, timess[i], () =>
                {
                    Singleton<SoundManager>.Instance.PlayThrottled(55001, transform.position, false);
                    // Random.Range on ints excludes the upper bound, so each volley has 2, 3 or 4
                    // pieces.
                    int amount = UnityEngine.Random.Range(2, 5);
                    for (int j = 0; j < amount; j++)
                    {
                        // Picks a piece width through leftBulletPriority. Start columns are drawn
                        // independently, so pieces in one volley may overlap.
                        var index = RandomHelper.WeightedIndex(new float[] { 50, 40, 5, 5 });
                        var type = leftBulletPriority[index];
                        GenerateBullet(UnityEngine.Random.Range(0, 21), type, 16092);
                    }
                }));
            }

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 8, () =>
            {
                result.Resolve();
                PlayIdle();
            }));

            return result;
        }

        /// <summary>
        /// Returns to idle only while the unit is still active, so an inactive boss does not
        /// restart the idle loop.
        /// </summary>
        private void PlayIdle()
        {
            if (Unit.Controller.Data.IsActive)
            {
                SpineModel.PlayAnimation("idle", true, true);
            }
        }

        /// <summary>
        /// Fixed laser: after the wind-up, the laser fires straight at -90 degrees for its
        /// lifetime. The close animation plays when that time is up, and the promise resolves 2 s
        /// after the laser ends.
        /// </summary>
        public IPromise2 Ability2__()
        {
            var result = new Promise();
            mLaser.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90));
            // The lifetime is read before the wind-up and is used for both timers below.
            var time = mLaser.GetComponent<LifeTimeCmp>().Life;
            this.SpineModel.PlayAnimation("attack2", false, true).Then((complete) =>
            {
                if (!complete)
                    return;
                Singleton<SoundManager>.Instance.PlaySound(55006, true);
                this.SpineModel.PlayAnimation("attack3", true, true);
                MouthLight.SetActive(true);
                mLaser.StartLife();

                StartCoroutine(CoroutineExtensions.YieldDelay(this, time, () =>
                {
                    MouthLight.SetActive(false);
                    Singleton<SoundManager>.Instance.StopSfx();
                    Singleton<SoundManager>.Instance.PlayThrottled(55013, transform.position, false);
                    this.SpineModel.PlayAnimation("attack4", false, true).Then((bool done) =>
                    {
                        if (!done)
                            return;
                        PlayIdle();
                    });
                }));

                StartCoroutine(CoroutineExtensions.YieldDelay(this, time + 2f, () =>
                {
                    result.Resolve();
                }));
            });
            return result;

        }

        /// <summary>
        /// Aimed volleys: at the attack animation's event, a 7 s tween drives progress from 0 to 7.
        /// Each time progress reaches the next whole number, one danmaku pattern fires toward the
        /// player. Above half health this is pattern 0 capped at 7 shots; at or below half it is
        /// pattern 1 capped at 9.
        /// </summary>
        public IPromise2 Ability2_()
        {
            var result = new Promise();
            SpineModel.PlayAnimationWithEvent("attack", () =>
            {
                SpineModel.PlayAnimationNoPromise("attack3", true, true);
                int fired = 0;
                int maxShots = 7;
                int shotType = 0;
                if (Boss.Stats.Current <= Boss.Stats.Max / 2f)
                {
                    maxShots = 9;
                    shotType = 1;
                }
                float progress = 0f;
                var tweener = DOTween.To(() => progress, x => progress = x, 7f, 7f);
                tweener.onUpdate += () =>
                {
                    // At most one shot fires per update, so a long frame that skips several whole
                    // numbers catches up one shot per following frame.
                    if (progress >= fired)
                    {
                        fired++;
                        // A missing player skips the shot but still counts it against the cap.
                        if (fired <= maxShots && Boss.PlayerUnit != null)
                        {
                            mDanmaku.SetDirect(shotType, Boss.PlayerUnit.transform.position - transform.position);
                            mDanmaku.Play(shotType);
                        }
                    }
                    // Kill is called without completing the tween, so onComplete does not run:
                    // idle is not replayed and the promise stays unresolved.
                    if (Boss.Dead)
                    {
                        tweener.Kill();
                    }
                };
                tweener.onComplete += () =>
                {
                    PlayIdle();
                    result.Resolve();
                };

            }, true, 1f, true);
            return result;
        }

        /// <summary>
        /// Returns initPos moved by a random non-zero offset of -3 to 2 that lands in 0 to 19. Up
        /// to 100 redraws are tried; after that it logs an error and returns the last draw as is.
        /// </summary>
        private int RandomPos(int initPos)
        {
            // Example: initPos 0 can only yield 1 or 2, since every negative offset falls below 0
            // and an offset of 0 is redrawn.
            int result = initPos + UnityEngine.Random.Range(-3, 3);

            var i = 0;
            while (result == initPos || result < 0 || result >= 20)
            {
                result = initPos + UnityEngine.Random.Range(-3, 3);
                i++;
                if (i == 100)
                {
                    Debug.LogError("some thing wrong");
                    break;
                }
            }


            return result;

        }

        /// <summary>
        /// Single-hole wall: 20 bullets spaced 1 unit apart, starting 10 units left of the body at
        /// its height, all moving down except the one at index holeLeft.
        /// </summary>
        private void DoNextBrick(int holeLeft = 0)
        {
            Singleton<SoundManager>.Instance.PlayThrottled(55001, transform.position, false);
            var start = transform.position;
            float left = start.x - 10f;
            var bottom = start.y;

            var yDis = 1f;
            int count = 20;

            var param = ConfigManager.Instance.GetBulletData(16088);
            // The bullets are spawned at the origin and placed in the loop; the hole's bullet is
            // spawned too and removed at once.
            var arr = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(param.Prefab, param.Id, UnitKind.Creep, Vector2.zero, count);
            for (int i = 0; i < count; i++)
            {
                var item = arr[i];

                if (i == holeLeft)
                {
                    item.GetComponent<DeathComponent>().Die(null, null,true);
                    continue;
                }
                var tmpX = left + i * yDis;
                var newPos = new Vector2(tmpX, bottom);
                item.transform.position = newPos;
                item.transform.rotation = Quaternion.Euler(0, 0, 270);
                var bullet = item.GetComponent<BulletCmp>();
                item.Owner = this.mStoneStatueController.Unit.Controller.Data;
                bullet.Damage = 3f;

                var dir = Vector2.down;
                bullet.StartMoveBullet(dir);
            }
        }

        /// <summary>
        /// 打左边和右边
        /// </summary>
        private void DoNextBrickL(int holeLeft = 0, int holeRight = 0)
        {
            // Spawns 15 bullets 1.5 units apart, starting 10.5 units left of the body at its
            // height, and moves them down. The bullets at indices holeLeft and holeRight are
            // removed at once, leaving two gaps. Example: holeLeft 4 removes the bullet at the
            // body's x minus 4.5.
            Singleton<SoundManager>.Instance.PlayThrottled(55001, transform.position, false);
            var start = transform.position;
            float left = start.x - 10.5f;
            var bottom = start.y;

            var yDis = 1.5f;
            int count = 15;

            var param = ConfigManager.Instance.GetBulletData(16088);
            var arr = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(param.Prefab, param.Id, UnitKind.Creep, Vector2.zero, count);
            for (int i = 0; i < count; i++)
            {
                var item = arr[i];

                if (i == holeLeft || i == holeRight)
                {
                    item.GetComponent<DeathComponent>().Die(null, null,true);
                    continue;
                }
                var tmpX = left + i * yDis;
                var newPos = new Vector2(tmpX, bottom);
                item.transform.position = newPos;
                item.transform.rotation = Quaternion.Euler(0, 0, 270);
                var bullet = item.GetComponent<BulletCmp>();
                item.Owner = this.mStoneStatueController.Unit.Controller.Data;
                bullet.Damage = 3f;

                var dir = Vector2.down;
                bullet.StartMoveBullet(dir);
            }
        }

        /// <summary>
        /// Piece walls: six walls from ArrangeAndShoot at 2 s steps from 2 to 12 s. The promise
        /// resolves on the 12 s timer.
        /// </summary>
        public IPromise2 Ability3()
        {
            var result = new Promise();
            SpineModel.PlayAnimation("attack3", true, true);
            var initPos = 10;
            int[] poses = new int[7];
            for (int i = 0; i < 7; i++)
            {
                initPos = RandomPos(initPos);
                poses[i] = initPos;
            }

            float[] timess = new float[] { 2f, 4f, 6f, 8f, 10f, 12f };
            for (int i = 0; i < timess.Length; i++)
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, timess[i], () =>
               {
                   ArrangeAndShoot();
                   Singleton<SoundManager>.Instance.PlayThrottled(55001, transform.position, false);
               }));
            }

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 12, () =>
            {
                result.Resolve();
                PlayIdle();
            }));

            return result;
        }

        /// <summary>
        /// Five lattice walls from Create1AndShoot at 2.5 s steps, ending at 12.5 s; the promise
        /// resolves at 13 s.
        /// </summary>
        public IPromise2 Ability4()
        {
            var result = new Promise();
            SpineModel.PlayAnimation("attack3", true, true);
            var initPos = 10;
            int[] poses = new int[7];
            for (int i = 0; i < 7; i++)
            {
                initPos = RandomPos(initPos);
                poses[i] = initPos;
            }

            float[] timess = new float[] { 2.5f, 5f, 7.5f, 10f, 12.5f };
            for (int i = 0; i < timess.Length; i++)
            {
                StartCoroutine(CoroutineExtensions.YieldDelay(this, timess[i], () =>
               {
                   Create1AndShoot();
                   Singleton<SoundManager>.Instance.PlayThrottled(55002, transform.position, false);
               }));
            }

            StartCoroutine(CoroutineExtensions.YieldDelay(this, 13, () =>
            {
                result.Resolve();
                PlayIdle();
            }));

            return result;
        }



        /// <summary>
        /// Builds one wall of four-bullet pieces across the 22 columns, leaving 2 or 3 hole columns
        /// empty. Pieces are laid left to right and sized so that none crosses the next hole, which
        /// keeps every hole column clear.
        /// </summary>
        void ArrangeAndShoot()
        {
            if (holeOrder == null)
            {
                holeOrder = new int[BULLETNUMO];
                for (int i = 0; i < BULLETNUMO; i++)
                {
                    holeOrder[i] = i;
                }
            }
            // Range(2, 4) gives 2 or 3 holes.
            int amount = UnityEngine.Random.Range(2, 4);
            RandomHelper.Shuffle(holeOrder);
            bool isHaveN = false;
            int safeDis = 3;
            // Checks whether any of the first amount shuffled columns lies within 3 of an old
            // hole. isHaveN becomes true on the first such match, and also when there are no old
            // holes.
            if (leftBulletHole.Count > 0)
            {
                for (int i = 0; i < amount; i++)
                {
                    int temp = holeOrder[i];
                    for (int j = 0; j < leftBulletHole.Count; j++)
                    {
                        if (Mathf.Abs(temp - leftBulletHole[j]) <= safeDis)
                        {
                            isHaveN = true;
                            break;
                        }
                    }
                    if (isHaveN)
                        break;
                }
            }
            else
            {
                isHaveN = true;//列表没有东西
            }

            // When no shuffled candidate was near an old hole, one hole is kept close to the
            // previous wall's first hole (moved by -3 to 2 and clamped to 0 to 20), and one fewer
            // new hole is drawn. Otherwise the old holes are dropped.
            if (!isHaveN)
            {
                int backA = Mathf.Clamp((leftBulletHole[0] + UnityEngine.Random.Range(-3, 3)), 0, 20);
                leftBulletHole.Clear();
                leftBulletHole.Add(backA);
                amount--;
            }
            else
            {
                leftBulletHole.Clear();
            }

            int index = 0;
            for (int i = 0; i < amount; i++)
            {
                // Candidates are taken in shuffled order, skipping columns outside 5 to 16 and any
                // within 1 of a hole already chosen, so new holes are at least 2 apart.
                var column = holeOrder[index++];
                var attempts = 0;
                while (column < 5 || column >= 17 || IsNearly(leftBulletHole, column, 1))
                {
                    column = holeOrder[index++];
                    attempts++;
                    if (attempts >= 999)
                    {
                        Debug.LogError("something wrong");
                        break;
                    }
                }
                leftBulletHole.Add(column);
            }
            // Sorting lets the fill loop below meet the holes in left-to-right order.
            leftBulletHole.Sort();

            int current = 0;
            int count = 0;
            int loops = 0;

            //开始不停放子弹
            while (current < BULLETNUMO)
            {
                // next is the next hole column, or 22 once the holes are used up, so the last
                // stretch is filled to the right edge.
                int next = BULLETNUMO;
                if (count < leftBulletHole.Count)
                    next = leftBulletHole[count];
                int fark = next - current;
                // A gap of zero or less means current sits on a hole; the hole is skipped, so that
                // column gets no bullets.
                if (fark <= 0)
                {
                    current++;
                    count++;
                }
                else
                {
                    // A gap of 1 to 3 is filled with a piece of exactly that width, because a
                    // piece's type equals the number of columns it spans.
                    if (fark <= 3)
                    {
                        GenerateBullet(current, fark, 16089);
                        current += fark;
                    }
                    else
                    {
                        // A gap of 4 or more gets a random width of 1 to 4, which can never pass
                        // the hole. Example with holes 7 and 12: draws of 3 then 4 fill columns 0
                        // to 6, column 7 is skipped, columns 8 to 11 are filled next, and 12 is
                        // skipped.
                        var i = RandomHelper.WeightedIndex(new float[] { 50, 40, 5, 5 });
                        var tmpFark = leftBulletPriority[i];
                        GenerateBullet(current, tmpFark, 16089);
                        current += tmpFark;
                    }

                }
                loops++;
                // Loop guard: logs an error and stops after 999 passes.
                if (loops >= 999)
                {
                    Debug.LogError("somthing wrong");
                    break;
                }
            }
        }

        /// <summary>
        /// True if target lies within distance of any value in list, inclusive; an empty list gives
        /// false.
        /// </summary>
        bool IsNearly(List<int> list, int targey, int distance = 1)
        {
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                if (Mathf.Abs(targey - list[i]) <= distance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Spawns one four-bullet piece whose left column is start and which spans type columns.
        /// Type 1 is a vertical line over rows 0 to 3, type 2 a 2 by 2 square, type 3 a row of
        /// three with one bullet above its middle, and type 4 a horizontal line of four. All four
        /// bullets move down with damage 3.
        /// </summary>
        void GenerateBullet(int start, int type, int bulletId = 16089)
        {
            Vector2[] poses = new Vector2[4];
            switch (type)
            {
                case 1:
                    poses[0] = GetPos(start, 0, 0);
                    poses[1] = GetPos(start, 0, 1);
                    poses[2] = GetPos(start, 0, 2);
                    poses[3] = GetPos(start, 0, 3);
                    break;
                case 2:
                    int sedMode = RandomHelper.WeightedIndex(new float[] { 10, 10, 10, 10, 10, 10, 10, 10, 10 });
                    sedMode = 0;
                    switch (sedMode)
                    {
                        case 0:
                            // With i from 0 to 2, the square covers rows i and i+1 of columns
                            // start and start+1.
                            int i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);

                            poses[2] = GetPos(start, 0, i + 1);
                            poses[3] = GetPos(start, 1, i + 1);
                            break;
                        case 1:
                            int m = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 1, m);
                            poses[1] = GetPos(start, 0, m + 1);
                            poses[2] = GetPos(start, 1, m + 1);
                            poses[3] = GetPos(start, 1, m + 2);
                            break;
                        case 2:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 0, i + 2);
                            break;
                        case 3:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 1, i);
                            poses[1] = GetPos(start, 1, i + 1);
                            poses[2] = GetPos(start, 0, i + 2);
                            poses[3] = GetPos(start, 1, i + 2);
                            break;
                        case 4:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 0, i + 2);
                            poses[3] = GetPos(start, 1, i + 2);
                            break;
                        case 5:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 1, i + 2);
                            break;
                        case 6:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 0, i + 1);
                            poses[3] = GetPos(start, 0, i + 2);
                            break;
                        case 7:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 1, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 0, i + 2);
                            break;
                        case 8:
                            i = UnityEngine.Random.Range(0, 2);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 1, i + 2);
                            break;


                    }

                    break;
                case 3:
                    int sedModd = RandomHelper.WeightedIndex(new float[] { 10, 10, 10, 10, 10, 10, 10, 10 });
                    sedModd = 0;
                    switch (sedModd)
                    {
                        case 0:
                            // With i from 0 to 2, the row of three sits at row i and the extra
                            // bullet sits at row i+1 above the middle column.
                            int i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 2, i);
                            poses[3] = GetPos(start, 1, i + 1);
                            break;
                        case 1:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 1, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 2, i + 1);
                            break;
                        case 2:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 2, i);
                            poses[3] = GetPos(start, 0, i + 1);
                            break;
                        case 3:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 2, i);
                            poses[3] = GetPos(start, 2, i + 1);
                            break;
                        case 4:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 2, i + 1);
                            break;
                        case 5:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 2, i);
                            poses[1] = GetPos(start, 0, i + 1);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 2, i + 1);
                            break;
                        case 6:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 1, i);
                            poses[1] = GetPos(start, 2, i);
                            poses[2] = GetPos(start, 0, i + 1);
                            poses[3] = GetPos(start, 1, i + 1);
                            break;
                        case 7:
                            i = UnityEngine.Random.Range(0, 3);
                            poses[0] = GetPos(start, 0, i);
                            poses[1] = GetPos(start, 1, i);
                            poses[2] = GetPos(start, 1, i + 1);
                            poses[3] = GetPos(start, 2, i + 1);
                            break;


                    }
                    break;
                case 4:
                    // The line sits at a random row from 0 to 3 and spans columns start to
                    // start+3.
                    int j = UnityEngine.Random.Range(0, 4);
                    poses[0] = GetPos(start, 0, j);
                    poses[1] = GetPos(start, 1, j);
                    poses[2] = GetPos(start, 2, j);
                    poses[3] = GetPos(start, 3, j);
                    break;
            }

            // The bullet config is looked up by id; the default id is the one ArrangeAndShoot
            // uses.
            var param = ConfigManager.Instance.GetBulletData(bulletId);
            var e = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(param.Prefab, param.Id, UnitKind.Creep, Vector2.zero, poses.Length);

            for (int k = 0; k < poses.Length; k++)
            {
                var item = e[k];
                item.transform.position = poses[k];

                item.transform.rotation = Quaternion.Euler(0, 0, 270);
                var bullet = item.GetComponent<BulletCmp>();
                item.Owner = this.mStoneStatueController.Unit.Controller.Data;
                bullet.Damage = 3f;

                var dir = Vector2.down;
                bullet.StartMoveBullet(dir);

            }
        }

        /// <summary>
        /// Maps grid cell (start + x, y) to world space: column 0 is 10.5 units left of the body
        /// and row 0 is 3 units below it, with 1 unit per step. Example: GetPos(5, 1, 2) gives the
        /// body's x minus 4.5 and y minus 1.
        /// </summary>
        Vector2 GetPos(int start, int x, int y)
        {
            var pos = transform.position;
            float init = pos.x - 10.5f;
            float _y = pos.y - 3;
            float yDis = 1f;

            float xDis = 1f;
            var newPos = start * yDis;
            init += newPos;
            return new Vector2(init + x * yDis, _y + y * xDis);
        }

        /// <summary>
        /// Builds one lattice wall of 22 columns by 5 rows of bullets, leaving empty the cells
        /// listed in beanList. Each hole column gets a path carved through all five rows, and other
        /// stretches get smaller cut-outs.
        /// </summary>
        void Create1AndShoot()
        {
            if (holeOrder == null)
            {
                holeOrder = new int[BULLETNUMO];
                for (int i = 0; i < BULLETNUMO; i++)
                {
                    holeOrder[i] = i;
                }
            }
            // Range(1, 4) gives 1 to 3 holes.
            int amount = UnityEngine.Random.Range(1, 4);
            RandomHelper.Shuffle(holeOrder);
            bool isHaveN = false;
            int safeDis = 3;
            if (leftBulletHole.Count > 0)
            {
                for (int i = 0; i < amount; i++)
                {
                    int temp = holeOrder[i];
                    for (int j = 0; j < leftBulletHole.Count; j++)
                    {
                        if (Mathf.Abs(temp - leftBulletHole[j]) <= safeDis)
                        {
                            isHaveN = true;
                            break;
                        }
                    }
                    if (isHaveN)
                        break;
                }
            }
            else
            {
                isHaveN = true;//列表没有东西
            }

            // Same carry-over rule as ArrangeAndShoot: either keep one hole near the old first
            // hole and draw one fewer, or drop all the old holes.
            if (!isHaveN)
            {
                int backA = Mathf.Clamp((leftBulletHole[0] + UnityEngine.Random.Range(-3, 3)), 0, 20);
                leftBulletHole.Clear();
                leftBulletHole.Add(backA);
                amount--;
            }
            else
            {
                leftBulletHole.Clear();
            }

            int index = 0;
            for (int i = 0; i < amount; i++)
            {
                bool tmpFlag = true;
                int tmpA = 0;
                // New holes must be more than 3 columns from the holes already chosen; when the
                // shuffled columns run out, that hole is not added.
                if (index >= holeOrder.Length)
                {
                    tmpFlag = false;
                }
                else
                {
                    tmpA = holeOrder[index++];
                    int tmpLoop = 0;
                    while ((tmpA < 5 || tmpA >= 17 || IsNearly(leftBulletHole, tmpA, 3)))
                    {
                        if (index >= holeOrder.Length)
                        {
                            tmpFlag = false;
                            break;
                        }
                        else
                        {
                            tmpA = holeOrder[index++];
                        }
                        tmpLoop++;
                        if (tmpLoop >= 999)
                        {
                            Debug.LogError("something wrong");
                            break;
                        }
                    }
                }

                if (tmpFlag)
                {
                    leftBulletHole.Add(tmpA);
                }
            }
            leftBulletHole.Sort();

            // Grid cells (column, row) that stay empty; every other cell in the 22 by 5 block gets
            // a bullet.
            List<GridPoint> beanList = new List<GridPoint>();

            int current = 0;
            int count = 0;
            int loops = 0;
            //开始不停放子弹
            while (current < BULLETNUMO)
            {
                int next = BULLETNUMO;
                if (count < leftBulletHole.Count)
                    next = leftBulletHole[count];
                int fark = next - current;
                // At or past a hole, a path through rows 0 to 4 is carved. Weight 2 picks a
                // straight column; weight 10 each picks a two-column stair that switches columns
                // at row 2, rising or falling. current then jumps 2 or 3 columns, and count moves
                // on to the next hole.
                if (fark <= 0)
                {
                    var i = RandomHelper.WeightedIndex(new float[] { 2, 10, 10 });
                    switch (i)
                    {

                        case 0:
                            beanList.Add(new GridPoint(current, 0));
                            beanList.Add(new GridPoint(current, 1));
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current, 3));
                            beanList.Add(new GridPoint(current, 4));
                            current += 2;
                            break;
                        case 1:
                            beanList.Add(new GridPoint(current, 0));
                            beanList.Add(new GridPoint(current, 1));
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current + 1, 2));
                            beanList.Add(new GridPoint(current + 1, 3));
                            beanList.Add(new GridPoint(current + 1, 4));
                            current += 3;
                            break;
                        case 2:
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current, 3));
                            beanList.Add(new GridPoint(current, 4));
                            beanList.Add(new GridPoint(current + 1, 0));
                            beanList.Add(new GridPoint(current + 1, 1));
                            beanList.Add(new GridPoint(current + 1, 2));
                            current += 3;
                            break;
                    }
                    count++;
                }
                else if (fark <= 1)
                {
                    // A gap of exactly 1 leaves that column completely filled.
                    current++;
                }
                else
                {
                    // A gap of 2 or more empties one of three sets: rows 0, 1, 2 and 4 of one
                    // column; rows 0 to 2 plus rows 3 and 4 of the next column; or rows 2 and 4
                    // plus rows 0 to 2 of the next column.
                    var i = RandomHelper.WeightedIndex(new float[] { 10, 10, 10 });
                    switch (i)
                    {

                        case 0:
                            beanList.Add(new GridPoint(current, 0));
                            beanList.Add(new GridPoint(current, 1));
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current, 4));
                            current += 2;
                            break;
                        case 1:
                            beanList.Add(new GridPoint(current, 0));
                            beanList.Add(new GridPoint(current, 1));
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current + 1, 3));
                            beanList.Add(new GridPoint(current + 1, 4));
                            current += 3;
                            break;
                        case 2:
                            beanList.Add(new GridPoint(current, 2));
                            beanList.Add(new GridPoint(current, 4));

                            beanList.Add(new GridPoint(current + 1, 0));
                            beanList.Add(new GridPoint(current + 1, 1));
                            beanList.Add(new GridPoint(current + 1, 2));

                            current += 3;
                            break;
                    }

                }
                loops++;
                // Same 999-pass guard as in ArrangeAndShoot.
                if (loops >= 999)
                {
                    Debug.LogError("somthing wrong");
                    break;
                }
            }

            var bulletId = 16090;
            var param = ConfigManager.Instance.GetBulletData(bulletId);
            // Spawns bullets one at a time for every cell not in beanList, row by row. GetPos is
            // called with start 0, so b is the column directly.
            for (int a = 0; a < 5; a++)
            {
                for (int b = 0; b < BULLETNUMO; b++)
                {
                    var start = IsInbeanList(beanList, b, a);
                    if (!start)
                    {
                        var item = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(param.Prefab, param.Id, UnitKind.Creep, Vector2.zero, 1)[0];

                        var pos = GetPos(0, b, a);
                        item.transform.position = pos;

                        item.transform.rotation = Quaternion.Euler(0, 0, 270);
                        var bullet = item.GetComponent<BulletCmp>();
                        item.Owner = this.mStoneStatueController.Unit.Controller.Data;
                        bullet.Damage = 3f;

                        var dir = Vector2.down;
                        bullet.StartMoveBullet(dir);
                    }
                }
            }


        }

        /// <summary>
        /// Linear search for a cell whose column is x and whose row is y.
        /// </summary>
        bool IsInbeanList(List<GridPoint> list, int x, int y)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (item.x == x && item.y == y)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs the list as comma-separated values through the error log.
        /// </summary>
        void LogList(List<int> list)
        {
            string result = "";
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                result += list[i] + ",";
            }
            Debug.LogError(result);
        }

        /// <summary>
        /// The same twin-hole brick walls as Ability1, at 2 s spacing from 2 to 12 s. The promise
        /// resolves on the 12 s timer, together with the last wall.
        /// </summary>
        public IPromise2 Ability5()
        {
            var result = new Promise();
            SpineModel.PlayAnimation("attack3", true, true);
            var initPos = 5;
            var initPos2 = 13;
            int[] poses = new int[7];
            int[] poses2 = new int[7];
            for (int i = 0; i < 7; i++)
            {
                initPos = Mathf.Clamp(RandomPos(initPos), 2, 8);
                poses[i] = initPos;
                initPos2 = Mathf.Clamp(RandomPos(initPos2), 9, 14);
                poses2[i] = initPos2;
            }

            float[] timess = new float[] { 2, 4, 6, 8, 10, 12 };
            for (int i = 0; i < timess.Length; i++)
            {
                int index = i + 1;
                StartCoroutine(CoroutineExtensions.YieldDelay(this, timess[i], () =>
               {
                   DoNextBrickL(poses[index], poses2[index]);
               }));
            }
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 12, () =>
            {
                result.Resolve();
                PlayIdle();
            }));

            return result;
        }

        /// <summary>
        /// Stops every danmaku pattern on this organ's component.
        /// </summary>
        public void StopAllDanmaku()
        {
            mDanmaku.StopAll();
        }

        public void Stop()
        {
            // 停止所有正在执行的协程
            this.transform.DOKill();
            // Cancels every pending delayed callback of this organ, so promises waiting on them
            // are not resolved by Stop. The laser and ball tweens target other transforms, so the
            // DOKill on this transform does not reach them.
            StopAllCoroutines();
            SpineModel.StopAnimation();
            mDanmaku.StopAll();
            // PlayIdle restarts idle only while the unit is active.
            PlayIdle();
        }

        /// <summary>
        /// Plays the animation named wudi after a two-frame wait and calls onComplete when it ends,
        /// whether or not it completed; a null onComplete is allowed.
        /// </summary>
        public void PlayWudi(Action onComplete)
        {
            StartCoroutine(DoWudi(onComplete));
        }

        IEnumerator DoWudi(Action onComplete)
        {
            yield return null;
            yield return null;
            this.SpineModel.PlayAnimation("wudi", false, true).Then((bool complete) =>
            {
                if (onComplete != null) onComplete();
            });
        }

        /// <summary>
        /// Damage lands on the boss controller's health, not this organ's, and is truncated to int.
        /// The phase clamps stop a single hit from passing a threshold: in phase 0 health floors at
        /// 75 percent and phase 1 begins, and in phase 1 it floors at 25 percent and phase 2
        /// begins. Example: Max 1000, Current 760 and a hit of 30 give 730, which is clamped to 750
        /// and starts phase 1.
        /// </summary>
        public override void OnTakeDamage(Unit2 source, DamageInfo damage)
        {
            var data = mStoneStatueController.Health.UnitData;
            // A zero-damage hit skips the change but still refreshes the UI and runs the death
            // checks.
            if (damage.Total != 0)
            { 
                data.Current -= (int)damage.Total;

                switch(mStoneStatueController.phase)
                {
                    case 0:
                        if (data.Current <= 0.75f * data.Max)
                        {
                            data.Current = Mathf.CeilToInt(0.75f * data.Max);
                            mStoneStatueController.SetPhase(1);
                        }
                        break;
                    case 1:
                        if (data.Current <= 0.25f * data.Max)
                        {
                            data.Current = Mathf.CeilToInt(0.25f * data.Max);
                            mStoneStatueController.SetPhase(2);
                        }
                        break;
                }

               
            }
           
            if(BossMessageUI.Instance)
                BossMessageUI.Instance.SetBossMessage(data, false, 0);

            // There are two separate death checks. This organ dies when its own HealthCmp is at 0
            // or less. The boss controller dies once the shared health reaches 0, which the phase
            // clamps hold off during phases 0 and 1.
            if (this.HurtCmp.HealthComponent.UnitData.Current <= 0)
            {
                GetComponent<DeathComponent>().Die(null, null, true);
            }
            if (data.Current <= 0)
            {
                mStoneStatueController.GetComponent<DeathComponent>().Die(null, null, true);
            }
         }

        /// <summary>
        /// Tears the organ down on death. It stops sounds, tweens tagged with this instance id and
        /// all coroutines, then shows Pass and swaps the intact collider for the broken one. It
        /// also cuts the laser and mouth glow and plays the death effects.
        /// </summary>
        protected override void OnOrganDeath(Unit2 killer)
        {
            Debug.Log("death");
            Singleton<SoundManager>.Instance.StopSfx();
            Singleton<SoundManager>.Instance.PlaySound(55003, false);
            DOTween.Kill(GetInstanceID());
            this.StopAllCoroutines();
            Pass.SetActive(true);
            NormalCollider.SetActive(false);
            var collider = GetComponent<Collider2D>();
            if (collider != null)
                collider.enabled = false;
            BrokenCollider.SetActive(true);
            mLaser.InterruptShine();
            MouthLight.SetActive(false);
            var deathEffect = transform.Find("DeathEffect");
            var boom = deathEffect.Find("Boom").GetComponent<ParticleSystem>();
            boom.Play();
            var smoke = deathEffect.Find("Smoke").GetComponent<ParticleSystem>();
            // This delay is started after StopAllCoroutines, so it survives; the smoke begins once
            // the boom's main duration has passed.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, boom.main.duration,
            () =>
            {
                smoke.Play();
            }));
            // The shake lasts as long as the boom effect.
            CameraController.Instance.Shake(0.2f, 0, 30, boom.main.duration, CameraController.ShakeType.Displace);
        }
    }

}

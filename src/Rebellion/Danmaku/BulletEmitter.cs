/*
 * Spawns and launches groups of bullets for a danmaku pattern, with its settings read once from a
 * key-value config in the constructor. Each entry in Offsets is a point in the origin's local
 * space and becomes one bullet. EmitOnce places all of them in one call, while EmitRoutine places
 * them one per interval over fixed-update steps. Each bullet is positioned through the origin's
 * matrix, turned by StartAngle and optionally toward Direction, rotated by RotationMode, and
 * handed to Fire either at once (ShootScope.One) or as a group after all are placed
 * (ShootScope.All). Initialize must run before emitting, because both emit paths read Origin.
 */
namespace Rebellion.Danmaku {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using KVLib;
    using UnityEngine;

    public abstract class BulletEmitter : DanmakuPattern {
        protected int BulletId;
        protected int BulletCount;
        protected BulletEffect Shooter;
        /// <summary>
        /// When true, the emit matrix gets an extra rotation so local +X points along Direction,
        /// expressed in the origin's local space.
        /// </summary>
        protected bool EnableDirect;
        protected BulletRotation RotationMode;
        /// <summary>
        /// One fires each bullet as soon as it is placed; All fires the whole list after the last
        /// bullet is placed.
        /// </summary>
        protected ShootScope ShootEntry;
        /// <summary>
        /// Seconds between placing a bullet and firing it; a value of zero or less fires
        /// immediately.
        /// </summary>
        protected float ShootDelay;
        /// <summary>
        /// Spacing between shots when a group is fired; zero fires all at once, a positive value
        /// steps from first to last, and a negative value steps from last to first with a period of
        /// its absolute value.
        /// </summary>
        protected float ShootInterval;
        /// <summary>
        /// Degrees added around Z to the origin frame; multiples of 360 are treated as no rotation.
        /// </summary>
        protected float StartAngle;
        protected Transform Origin;
        /// <summary>
        /// Cached from ConfigManager at construction and used only by EmitOnce; EmitRoutine looks
        /// the data up again on each run.
        /// </summary>
        private BulletData bulletData;
        protected int PlaySound;
        protected int OnePlaySound;
        protected int DownPlaySound;
        /// <summary>
        /// -1 means no configured damage, so the first emit fills it from the owner; after that the
        /// resolved value is kept for later emits.
        /// </summary>
        protected int BulletDamage = -1;
        /// <summary>
        /// Passed to AdjustShadowPosition on each bullet, both when it is placed and again when it
        /// is fired.
        /// </summary>
        protected float BulletHeight = 0.75f;
        protected BulletParentType BulletParent = BulletParentType.Common;
        /// <summary>
        /// One bullet is spawned per offset; both emit paths index this list, so it needs at least
        /// one entry before emitting.
        /// </summary>
        protected readonly List<Vector3> Offsets = new List<Vector3>();
        /// <summary>
        /// World-space aim direction, changed through SetAimDirection; OwnerDirect facing and the
        /// Shooter both use it.
        /// </summary>
        protected Vector2 Direction = Vector2.right;

        public BulletEmitter(DanmakuCmp cmp, KeyValue config) : base(cmp, config) {
            // BulletId and BulletCount are read without a null check, so the config is expected to
            // contain both keys; every other key below is optional and keeps its default when
            // absent.
            this.BulletId = config["BulletId"].GetInt();
            this.BulletCount = config["BulletCount"].GetInt();
            KeyValue keyValue = config["BulletHeight"];
            if (keyValue != null) {
                this.BulletHeight = keyValue.GetFloat();
            }

            keyValue = config["BulletParent"];
            if (keyValue != null) {
                // Zero selects Common; any other integer selects Owner.
                if (keyValue.GetInt() == 0) {
                    this.BulletParent = BulletParentType.Common;
                } else {
                    this.BulletParent = BulletParentType.Owner;
                }
            }

            keyValue = config["PlaySound"];
            if (keyValue != null) {
                this.PlaySound = keyValue.GetInt();
            }

            keyValue = config["OnePlaySound"];
            if (keyValue != null) {
                this.OnePlaySound = keyValue.GetInt();
            }

            // This setting is read from the lower-case key "downPlaySound", unlike the other sound
            // keys.
            keyValue = config["downPlaySound"];
            if (keyValue != null) {
                this.DownPlaySound = keyValue.GetInt();
            }

            keyValue = config["BulletDamage"];
            if (keyValue != null) {
                this.BulletDamage = keyValue.GetInt();
            }

            this.Shooter = DanmakuFactory.CreateBulletEffect(config["Shooter"]);
            keyValue = config["EnableDirect"];
            if (keyValue != null) {
                this.EnableDirect = keyValue.GetBool();
            }

            keyValue = config["BulletRotation"];
            if (keyValue != null) {
                // An unrecognised string leaves RotationMode unchanged, which is Identity unless
                // set elsewhere.
                switch (keyValue.Value) {
                case "Identity":
                    this.RotationMode = BulletRotation.Identity;
                    break;
                case "Radial":
                    this.RotationMode = BulletRotation.Radial;
                    break;
                case "OwnerDirect":
                    this.RotationMode = BulletRotation.OwnerDirect;
                    break;
                case "Left":
                    this.RotationMode = BulletRotation.Left;
                    break;
                case "Down":
                    this.RotationMode = BulletRotation.Down;
                    break;
                case "Right":
                    this.RotationMode = BulletRotation.Right;
                    break;
                case "Up":
                    this.RotationMode = BulletRotation.Up;
                    break;
                }
            }

            keyValue = config["ShootEntry"];
            if (keyValue != null) {
                // The integer is cast straight to the enum: 0 is One and 1 is All.
                this.ShootEntry = (ShootScope)keyValue.GetInt();
            }

            keyValue = config["ShootDelay"];
            if (keyValue != null) {
                this.ShootDelay = keyValue.GetFloat();
            }

            keyValue = config["ShootInterval"];
            if (keyValue != null) {
                this.ShootInterval = keyValue.GetFloat();
            }

            keyValue = config["StartAngle"];
            if (keyValue != null) {
                this.StartAngle = keyValue.GetFloat();
            }

            this.bulletData = ConfigManager.Instance.GetBulletData(this.BulletId);
        }

        public override void Initialize(Transform origin) {
            this.Origin = origin;
        }

        /// <summary>
        /// Overrides the rotation mode taken from config; it affects later emits and any
        /// EmitRoutine already running, since SpawnContext reads RotationMode live.
        /// </summary>
        public override void ApplyFlag(BulletRotation rotation) {
            this.RotationMode = rotation;
        }

        protected sealed override void EmitOnce() {
            // The fallback reads the owner unit's Damage2 component and truncates it to an int, so
            // 12.9 becomes 12.
            if (this.BulletDamage == -1) {
                Damage2 damage = this.owner.Unit.FindComponent<Damage2>();
                this.BulletDamage = (int)damage.Value;
            }

            Matrix4x4 localToWorldMatrix = this.Origin.localToWorldMatrix;
            // The modulo keeps whole turns from adding a matrix: 720 gives 0 and is skipped, while
            // 450 gives 90 and is applied as a 450-degree rotation.
            if (!Mathf.Approximately(this.StartAngle % 360f, 0f)) {
                Quaternion rotation = Quaternion.Euler(0f, 0f, this.StartAngle);
                // Post-multiplying applies the rotation in the origin's local frame, before its
                // own rotation and translation.
                localToWorldMatrix *= Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            }

            if (this.EnableDirect) {
                // MultiplyVector drops translation, so only the origin's rotation and scale change
                // Direction; for an unrotated origin and Direction (0,1), aimAngle comes out as
                // 90.
                Vector3 localDirection = this.Origin.worldToLocalMatrix.MultiplyVector(this.Direction);
                float aimAngle = Mathf.Atan2(localDirection.y, localDirection.x) * Mathf.Rad2Deg;
                Quaternion aimRotation = Quaternion.Euler(0f, 0f, aimAngle);
                localToWorldMatrix *= Matrix4x4.TRS(Vector3.zero, aimRotation, Vector3.one);
            }

            Vector3 position = this.Origin.position;
            // Units are spawned at zero and moved afterwards; the loop indexes Offsets by spawn
            // order, so spawned[i] takes Offsets[i].
            UnitController[] spawned = Singleton<UnitSpawnRoot>.Instance.SpawnUnits(this.bulletData.Prefab, this.bulletData.Id, this.team, Vector2.zero, this.Offsets.Count);
            for (int i = 0; i < spawned.Length; i++) {
                UnitController unitController = spawned[i];
                unitController.transform.position = localToWorldMatrix.MultiplyPoint3x4(Offsets[i]);
                Vector2 facing = Vector2.right;
                switch (this.RotationMode) {
                case BulletRotation.Radial:
                    // Radial points each bullet away from the origin's world position, so an
                    // offset of (1,0) under an identity matrix gives facing (1,0) and angle 0.
                    facing = (Vector2)(unitController.transform.position - position);
                    break;
                case BulletRotation.OwnerDirect:
                    facing = this.Direction;
                    break;
                case BulletRotation.Left:
                    facing = Vector2.left;
                    break;
                case BulletRotation.Down:
                    facing = Vector2.down;
                    break;
                case BulletRotation.Right:
                    facing = Vector2.right;
                    break;
                case BulletRotation.Up:
                    facing = Vector2.up;
                    break;
                }

                // Identity falls through with Vector2.right and gets 0.
                float facingAngle = Mathf.Atan2(facing.y, facing.x) * Mathf.Rad2Deg;
                unitController.transform.rotation = Quaternion.Euler(0f, 0f, facingAngle);
                BulletCmp bullet = unitController.GetComponent<BulletCmp>();
                if (this.BulletParent == BulletParentType.Owner) {
                    // Owner parenting makes the bullet follow the origin's later movement; Common
                    // leaves the bullet where the spawner placed it.
                    unitController.transform.parent = this.Origin;
                }

                unitController.Owner = this.unit;
                bullet.Damage = this.BulletDamage;
                bullet.AdjustShadowPosition(this.BulletHeight);
                if (this.ShootEntry == ShootScope.One) {
                    Fire(position, bullet);
                }
            }

            // Plays once per emit after the loop, rather than once per bullet.
            if (this.OnePlaySound != 0) {
                Singleton<SoundManager>.Instance.PlayThrottled(this.OnePlaySound, this.Origin.position, false);
            }

            if (ShootEntry == ShootScope.All) {
                // Bullets are fired as one list only after every bullet has been placed, so delays
                // and step order in the group Fire apply across the whole set.
                List<BulletCmp> bullets = new List<BulletCmp>(spawned.Length);
                for (int j = 0; j < spawned.Length; j++) {
                    bullets.Add(spawned[j].GetComponent<BulletCmp>());
                }

                Fire(position, bullets);
            }
        }

        protected sealed override IEnumerator EmitRoutine(Action onComplete) {
            SpawnContext context = new SpawnContext {
                Emitter = this
            };
            // This path takes the fallback damage from the scene WeaponCmp instead of Damage2; if
            // no weapon is found the value stays -1 and the lookup is retried on the next run.
            if (this.BulletDamage == -1) {
                WeaponCmp weaponCmp = this.owner.Unit.GetSceneComponent<WeaponCmp>();
                if (weaponCmp != null) {
                    float weaponDamage = weaponCmp.GetWeaponDamage(0);
                    this.BulletDamage = (int)weaponDamage;
                }
            }

            context.Data = ConfigManager.Instance.GetBulletData(this.BulletId);
            context.Direction = this.Direction;
            // The matrix, direction and origin position are captured once here, so bullets spawned
            // later in the routine use the pose from when it started, not the origin's current
            // pose.
            context.OriginMatrix = this.Origin.localToWorldMatrix;
            if (!Mathf.Approximately(this.StartAngle % 360f, 0f)) {
                Quaternion rotation = Quaternion.Euler(0f, 0f, this.StartAngle);
                context.OriginMatrix *= Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            }

            if (this.EnableDirect) {
                Matrix4x4 worldToLocalMatrix = this.Origin.worldToLocalMatrix;
                Vector3 localDirection = worldToLocalMatrix.MultiplyVector(context.Direction);
                float aimAngle = Mathf.Atan2(localDirection.y, localDirection.x) * Mathf.Rad2Deg;
                Quaternion aimRotation = Quaternion.Euler(0f, 0f, aimAngle);
                context.OriginMatrix *= Matrix4x4.TRS(Vector3.zero, aimRotation, Vector3.one);
            }

            context.OriginPosition = this.Origin.position;
            context.Spawned = new List<BulletCmp>(this.Offsets.Count);
            Action<Vector2> spawn = context.SpawnBullet;
            float elapse = 0f;
            int currentIndex;
            // A positive interval spawns offsets from first to last; zero or a negative value uses
            // the reverse branch.
            if (this.interval > 0f) {
                currentIndex = 0;
                // The first bullet is placed at once, before any wait.
                spawn(this.Offsets[currentIndex]);
                while (true) {
                    yield return new WaitForFixedUpdate();
                    elapse += Time.fixedDeltaTime;
                    if (elapse >= this.interval) {
                        // Catch-up: with an interval of 0.03 and a fixed step of 0.1, dueCount is
                        // 3, three bullets are placed in that step and 0.01 carries over.
                        int dueCount = (int)(elapse / this.interval);
                        for (int i = 0; i < dueCount; i++) {
                            currentIndex++;
                            if (currentIndex >= this.Offsets.Count) {
                                break;
                            }

                            spawn(this.Offsets[currentIndex]);
                        }

                        elapse -= dueCount * this.interval;
                    }

                    // The loop ends only once the index steps past the last offset, so onComplete
                    // comes one interval after the final bullet.
                    if (currentIndex >= this.Offsets.Count) {
                        break;
                    }
                }
            } else {
                // A negative interval runs last to first with a period of its absolute value; the
                // loop ends as soon as index 0 has been placed.
                float period = -this.interval;
                currentIndex = this.Offsets.Count - 1;
                spawn(this.Offsets[currentIndex]);
                do {
                    yield return new WaitForFixedUpdate();
                    elapse += Time.fixedDeltaTime;
                    if (elapse >= period) {
                        int dueCount = (int)(elapse / period);
                        for (int j = 0; j < dueCount; j++) {
                            currentIndex--;
                            if (currentIndex < 0) {
                                break;
                            }

                            spawn(this.Offsets[currentIndex]);
                        }

                        elapse -= dueCount * period;
                    }
                }
                while (currentIndex > 0);
            }

            // For ShootScope.One, each bullet was already fired inside SpawnBullet.
            if (this.ShootEntry == ShootScope.All) {
                this.Fire(context.OriginPosition, context.Spawned);
            }

            onComplete();
        }

        public override void SetAimDirection(Vector2 direction) {
            this.Direction = direction;
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, unlike the fixed-step timing in RepeatCall and
        /// EmitRoutine.
        /// </summary>
        public IEnumerator DelayedCall(float seconds, Action callback) {
            yield return new WaitForSeconds(seconds);
            callback();
        }

        /// <summary>
        /// Runs callback once immediately and then keeps a fixed-update accumulator, so the
        /// callback runs at least once; dueCalls is clipped so the total never goes past count.
        /// </summary>
        public IEnumerator RepeatCall(int count, float period, Action callback) {
            float elapse = 0f;
            int totalCount = 0;
            callback();
            totalCount = 1;
            do {
                yield return new WaitForFixedUpdate();
                elapse += Time.fixedDeltaTime;
                if (elapse >= period) {
                    int dueCalls = (int)(elapse / period);
                    totalCount += dueCalls;
                    if (totalCount > count) {
                        // Example: count 3, total already 2, and a long step yields dueCalls 2, so
                        // total becomes 4 and dueCalls is cut to 1.
                        dueCalls -= totalCount - count;
                    }

                    for (int i = 0; i < dueCalls; i++) {
                        callback();
                    }

                    elapse -= dueCalls * period;
                }
            }
            while (totalCount < count);
        }

        private void Fire(Vector2 position, BulletCmp bullet) {
            SingleShotContext shot = new SingleShotContext();
            shot.Emitter = this;
            shot.Position = position;
            shot.Bullet = bullet;
            // The delayed coroutine runs on the bullet itself, so it can only be started while the
            // bullet is active and it ends with the bullet; the delayed shot reads Direction when
            // it fires, not when it was scheduled.
            if (this.ShootDelay > 0f) {
                if (shot.Bullet.isActiveAndEnabled) {
                    shot.Bullet.StartCoroutine(this.DelayedCall(this.ShootDelay, new Action(shot.FireSingle)));
                }
            } else {
                this.Shooter.Execute(shot.Position, this.Direction, shot.Bullet);
                shot.Bullet.AdjustShadowPosition(this.BulletHeight);
                if (this.PlaySound != 0) {
                    Singleton<SoundManager>.Instance.PlayThrottled(this.PlaySound, this.Origin.position, false);
                }
                if (this.DownPlaySound != 0) {
                    // The down sound is scheduled to play after the bullet's configured Life in
                    // seconds.
                    shot.Bullet.StartCoroutine(this.DelayedCall(shot.Bullet.Data.Life, new Action(shot.PlayDownSoundNow)));
                }
            }
        }

        private void Fire(Vector2 position, List<BulletCmp> bullets) {
            GroupShotContext group = new GroupShotContext();
            group.Emitter = this;
            group.Position = position;
            group.Bullets = bullets;
            // An interval of about zero plays the one-shot sound and fires every bullet in list
            // order within this call.
            if (Mathf.Approximately(this.ShootInterval, 0f)) {
                if (this.OnePlaySound != 0) {
                    Singleton<SoundManager>.Instance.PlayThrottled(this.OnePlaySound, this.Origin.position, false);
                }
                for (int i = 0; i < group.Bullets.Count; i++) {
                    this.Fire(group.Position, group.Bullets[i]);
                }
                return;
            }
            if (this.ShootInterval > 0f) {
                ForwardStepState forward = new ForwardStepState();
                forward.Group = group;
                forward.index = 0;
                // The stepping coroutines run on the owner, so each RepeatCall tick fires the next
                // bullet by index until Bullets.Count shots have been made.
                this.owner.StartCoroutine(this.RepeatCall(forward.Group.Bullets.Count, this.ShootInterval, new Action(forward.StepForward)));
                return;
            }
            ReverseStepState reverse = new ReverseStepState();
            reverse.Group = group;
            reverse.index = reverse.Group.Bullets.Count - 1;
            this.owner.StartCoroutine(this.RepeatCall(reverse.Group.Bullets.Count, -this.ShootInterval, new Action(reverse.StepBackward)));
        }

        /// <summary>
        /// Holds the frame captured by EmitRoutine so SpawnBullet can run once per offset as the
        /// routine advances, collecting every bullet in Spawned for a later group fire.
        /// </summary>
        private sealed class SpawnContext {
            public BulletData Data;
            public BulletEmitter Emitter;
            public Matrix4x4 OriginMatrix;
            public Vector3 OriginPosition;
            public Vector2 Direction;
            public List<BulletCmp> Spawned;

            internal void SpawnBullet(Vector2 offset) {
                // Unlike EmitOnce, the world position is passed straight to SpawnUnit, and
                // RotationMode, BulletDamage and BulletParent are read from the emitter at each
                // call.
                UnitController unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(this.Data.Prefab, this.Data.Id, this.Emitter.team, this.OriginMatrix.MultiplyPoint3x4(offset));
                Vector2 direction = Vector2.right;
                switch (this.Emitter.RotationMode) {
                case BulletRotation.Radial:
                    direction = (Vector2)(unitController.transform.position - this.OriginPosition);
                    break;
                case BulletRotation.OwnerDirect:
                    direction = this.Direction;
                    break;
                case BulletRotation.Left:
                    direction = Vector2.left;
                    break;
                case BulletRotation.Down:
                    direction = Vector2.down;
                    break;
                case BulletRotation.Right:
                    direction = Vector2.right;
                    break;
                case BulletRotation.Up:
                    direction = Vector2.up;
                    break;
                }

                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                unitController.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                BulletCmp bullet = unitController.GetComponent<BulletCmp>();
                this.Spawned.Add(bullet);
                if (this.Emitter.BulletParent == BulletParentType.Owner) {
                    unitController.transform.parent = this.Emitter.Origin;
                }

                unitController.Owner = this.Emitter.unit;
                bullet.Damage = this.Emitter.BulletDamage;
                bullet.AdjustShadowPosition(this.Emitter.BulletHeight);
                if (this.Emitter.ShootEntry == ShootScope.One) {
                    this.Emitter.Fire(this.OriginPosition, bullet);
                }
            }
        }

        /// <summary>
        /// Carries one bullet's firing data for a delayed call; DownSoundCallback keeps the
        /// delegate created on the first use so later fires reuse it.
        /// </summary>
        private sealed class SingleShotContext {
            public BulletEmitter Emitter;
            public Vector2 Position;
            public BulletCmp Bullet;
            public Action DownSoundCallback;

            internal void FireSingle() {
                this.Emitter.Shooter.Execute(this.Position, this.Emitter.Direction, this.Bullet);
                this.Bullet.AdjustShadowPosition(this.Emitter.BulletHeight);
                if (this.Emitter.PlaySound != 0) {
                    Singleton<SoundManager>.Instance.PlayThrottled(this.Emitter.PlaySound, this.Emitter.Origin.position, false);
                }
                if (this.Emitter.DownPlaySound != 0) {
                    this.Bullet.StartCoroutine(this.Emitter.DelayedCall(this.Bullet.Data.Life, this.DownSoundCallback ?? (this.DownSoundCallback = new Action(this.PlayDownSound))));
                }
            }

            internal void PlayDownSound() {
                Singleton<SoundManager>.Instance.PlayThrottled(this.Emitter.DownPlaySound, this.Emitter.Origin.position, false);
            }

            internal void PlayDownSoundNow() {
                Singleton<SoundManager>.Instance.PlayThrottled(this.Emitter.DownPlaySound, this.Emitter.Origin.position, false);
            }
        }

        private sealed class GroupShotContext {
            public BulletEmitter Emitter;
            public Vector2 Position;
            public List<BulletCmp> Bullets;
        }

        /// <summary>
        /// Each call fires bullets[index] and then moves index up by one, so repeated calls walk
        /// the list from 0 upward.
        /// </summary>
        private sealed class ForwardStepState {
            public int index;
            public GroupShotContext Group;

            internal void StepForward() {
                BulletEmitter emitter = this.Group.Emitter;
                Vector2 position = this.Group.Position;
                List<BulletCmp> bullets = this.Group.Bullets;
                int current = this.index;
                this.index = current + 1;
                emitter.Fire(position, bullets[current]);
            }
        }

        /// <summary>
        /// Starts at the last index and moves down by one after each fire, walking the list
        /// backwards.
        /// </summary>
        private sealed class ReverseStepState {
            public int index;
            public GroupShotContext Group;

            internal void StepBackward() {
                BulletEmitter emitter = this.Group.Emitter;
                Vector2 position = this.Group.Position;
                List<BulletCmp> bullets = this.Group.Bullets;
                int current = this.index;
                this.index = current - 1;
                emitter.Fire(position, bullets[current]);
            }
        }

        /// <summary>
        /// Identity and Right both face angle 0; Radial faces outward from the origin, OwnerDirect
        /// faces Direction, and the rest face fixed screen directions.
        /// </summary>
        public enum BulletRotation {
            Identity,
            Radial,
            OwnerDirect,
            Left,
            Down,
            Right,
            Up
        }
        /// <summary>
        /// Owner parents each bullet to the emitter's origin, and Common leaves it under whatever
        /// parent the spawner gave it.
        /// </summary>
        public enum BulletParentType {
            Owner,
            Common
        }
        public enum ShootScope {
            One,
            All
        }

        public delegate bool BulletCondition();

    }
}

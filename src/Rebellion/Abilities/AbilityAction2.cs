/*
 * Base type for the data-driven steps an ability runs, plus a factory that builds the right
 * subclass from a type string and its KeyValue block. The constructor stores the ability, its
 * parameter reader and the block's "Target" entry so that subclasses can resolve targets and read
 * numbers from their own constructors onward. Callers build an action with Create, call Initialize
 * once, then call Execute whenever the step fires, optionally passing the unit that triggered it.
 * Composite actions, such as the condition and ActOnTarget classes here, hold child actions built
 * from nested blocks and forward both Initialize and Execute to them.
 */
using System;

using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public abstract class AbilityAction2
    {
        /// <summary>
        /// Returns the type string that was handed to Create and the constructor, such as "Damage"
        /// or "ForEach", unchanged.
        /// </summary>
        public string ActionType
        {
            get
            {
                return actionType;
            }
        }
        /// <summary>
        /// Parameter reader returned by the ability's GetParamReader; subclasses call TryGetInt,
        /// TryGetFloat, TryGetSpecialInt and HasFlag on it to read configured values and flags.
        /// </summary>
        protected Ability3 owner;
        /// <summary>
        /// The ability that built this action; it is passed on to TargetResolver.ResolveTargets and
        /// TargetResolver.LoadComponents so that targets and nested actions are resolved against
        /// the same ability.
        /// </summary>
        protected AbilityBase context;
        /// <summary>
        /// Backing field for ActionType; it is set once in the constructor.
        /// </summary>
        protected string actionType;
        /// <summary>
        /// The action's whole KeyValue block; subclasses read their own keys from it, while
        /// targetData keeps only its "Target" entry.
        /// </summary>
        protected KeyValue data;

        /// <summary>
        /// KeyValue Target
        /// </summary>
        protected KeyValue targetData;

        /// <summary>
        /// The base constructor runs before any subclass constructor body, so owner, context and
        /// targetData are already set when a subclass reads parameters or loads nested actions.
        /// GetParamReader is called on the ability, so ability must not be null.
        /// </summary>
        public AbilityAction2(string type, KeyValue keyValue, AbilityBase ability)
        {
            actionType = type;
            owner = ability.GetParamReader();
            context = ability;
            data = keyValue;
            // Cached once at construction and handed to TargetResolver.ResolveTargets by the
            // subclasses shown here on every Execute.
            targetData = keyValue["Target"];
        }

        /// <summary>
        /// Runs the step. The unit is optional and is passed through to target resolution and to
        /// child actions; composite actions pass each resolved target's unit to their children
        /// instead.
        /// </summary>
        public abstract void Execute(Unit2 unit = null);
        /// <summary>
        /// No-op by default; the composite actions shown here override it only to forward the call
        /// to every child action they hold.
        /// </summary>
        public virtual void Initialize()
        {
        }
        /// <summary>
        /// Protected hook whose base body does nothing; overriding classes supply their own
        /// teardown.
        /// </summary>
        protected virtual void OnCleanup()
        {
        }

        /// <summary>
        /// 工厂方法
        /// Simple Factory
        /// </summary>
        public static AbilityAction2 Create(string type, KeyValue keyValue, AbilityBase ability)
        {
            // Stays null when no case matches, so Create returns null for an unknown or misspelled
            // type, and callers must check the result before they use it.
            AbilityAction2 msgAction = null;
            // String switch matching is ordinal and case-sensitive: "damage" or "Damage " match no
            // case and fall to default.
            switch (type)
            {
                case "ApplyModifier":            // 应用一个Modifier
                    msgAction = new ModifierAbility(type, keyValue, ability);
                    break;
                case "RemoveModifier":          // 移除一个Modifier
                    msgAction = new ModifierRemoverAbility(type, keyValue, ability);
                    break;
                case "RunScript":               // 运行脚本
                    msgAction = new ReflectiveInvokeAbility(type, keyValue, ability);
                    break;
                case "Random":                  // 随机一种情况
                    msgAction = new ChanceAbility(type, keyValue, ability);
                    break;
                case "Heal":                    // 恢复生命
                    msgAction = new HealAbility(type, keyValue, ability);
                    break;
                case "Knockback":               // 击退
                    msgAction = new KnockbackAbility(type, keyValue, ability);
                    break;
                case "SpawnUnit":               // 创建一个单位
                    msgAction = new SpawnUnitAbility(type, keyValue, ability);
                    break;
                case "SpawnHeroAction":           // 创建英雄
                    msgAction = new DoubleHeroAbility(type, keyValue, ability);
                    break;
                case "CreateThinker":           // 创建一个思考单位
                    msgAction = new SpawnThinker(type, keyValue, ability);
                    break;
                case "FollowTarget":            // 跟随单位
                    msgAction = new FollowEndAbility(type, keyValue, ability);
                    break;
                case "AttachEffect":
                    msgAction = new SpawnEffectAbility(type, keyValue, ability);
                    break;
                case "Damage":
                    msgAction = new DealDamage(type, keyValue, ability);
                    break;
                case "MultipleShoot":
                    msgAction = new ShootAbility(type, keyValue, ability);
                    break;
                case "Dash":
                    msgAction = new Dash(type, keyValue, ability);
                    break;
                case "DashToTarget":
                    msgAction = new DashAbility(type, keyValue, ability);
                    break;
                case "DecreaseModifierStack":
                    msgAction = new ModifierStackAbility(type, keyValue, ability);
                    break;
                // Builds a composite that resolves its own Target block and runs the nested
                // "Action" list once for each resolved target.
                case "ActOnTarget":
                    msgAction = new ActOnTarget(type, keyValue, ability);
                    break;
                case "DelayedAction":
                    msgAction = new DelayedActionAbility(type, keyValue, ability);
                    break;
                case "Attack":
                    msgAction = new UnlockAndAttackAbility(type, keyValue, ability);
                    break;
                case "LevelUpAbility":
                    msgAction = new LevelUpAbility2(type, keyValue, ability);
                    break;
                case "Jump":
                    msgAction = new JumpAbility(type, keyValue, ability);
                    break;
                case "PlayAnimation":
                    msgAction = new AnimationAbility(type, keyValue, ability);
                    break;
                case "PlayLoopAnimation":
                    msgAction = new SpineAnimationAbility(type, keyValue, ability);
                    break;
                // Sets or clears a named flag on a named ability of each resolved target;
                // "AbilityHasState" below reads such a flag back through its owner's HasFlag.
                case "AbilityState":
                    msgAction = new SetAbilityState(type, keyValue, ability);
                    break;
                // Branch action: runs its OnTrue or its OnFalse list depending on whether the
                // owner has the flag named by "State".
                case "AbilityHasState":
                    msgAction = new AbilityHasStateCondition(type, keyValue, ability);
                    break;
                case "ParabolaBullet":
                    msgAction = new ParabolaBulletAbility(type, keyValue, ability);
                    break;
                case "SetAbilityParam":
                    msgAction = new AbilityParamSetter(type, keyValue, ability);
                    break;
                case "ReturnDamage":
                    msgAction = new DamageReturnAbility(type, keyValue, ability);
                    break;
                case "GetGold":
                    msgAction = new GiveGoldAbility(type, keyValue, ability);
                    break;
                case "Boomerang":
                    msgAction = new SpawnBullet(type, keyValue, ability);
                    break;
                case "BlinkToTarget":
                    msgAction = new TeleportAbility(type, keyValue, ability);
                    break;
                case "ShootBullet":
                    msgAction = new FireBulletAbility(type, keyValue, ability);
                    break;
                case "LockOnEnemy":
                    msgAction = new LaserAbility(type, keyValue, ability);
                    break;
                case "Teleport":
                    msgAction = new NoOpAbility2(type, keyValue, ability);
                    break;
                case "Shake":
                    msgAction = new CameraShakeAbility(type, keyValue, ability);
                    break;
                case "DestroyUnit":
                    msgAction = new RemoveTargetsAbility(type, keyValue, ability);
                    break;
                case "LogAction":
                    msgAction = new LogAbility(type, keyValue, ability);
                    break;
                case "SetSecondPickup":
                    msgAction = new FirstPickupClearer(type, keyValue, ability);
                    break;
                case "UnitFall":
                    msgAction = new FallTweenAbility(type, keyValue, ability);
                    break;
                case "BulletSplit":
                    msgAction = new SpreadBullets(type, keyValue, ability);
                    break;
                case "OrdinalBulletSplit":
                    msgAction = new SpreadShotAbility(type, keyValue, ability);
                    break;
                case "StarSystemSplit":
                    msgAction = new StarBulletAbility(type, keyValue, ability);
                    break;
                case "GenerateBullet":
                    msgAction = new SpawnBulletAbility(type, keyValue, ability);
                    break;
                case "UnitPositionOffset":
                    msgAction = new OffsetMoveAbility(type, keyValue, ability);
                    break;
                case "UnitAngleOffset":
                    msgAction = new RandomRotateAbility(type, keyValue, ability);
                    break;
                case "MoveBullet":
                    msgAction = new VelocityOffsetAbility(type, keyValue, ability);
                    break;
                case "BulletRotateAround":
                    msgAction = new RotateAroundAbility(type, keyValue, ability);
                    break;
                case "CrystalRoad":
                    msgAction = new CrystalRoadAbility(type, keyValue, ability);
                    break;
                case "ForEach":
                    msgAction = new RepeatAbility(type, keyValue, ability);
                    break;
                case "AttachWave":
                    msgAction = new WaveCircleAbility(type, keyValue, ability);
                    break;
                case "Danmaku":
                    msgAction = new PlayDanmaku(type, keyValue, ability);
                    break;
                case "EnableShield":
                    msgAction = new ShieldAbility(type, keyValue, ability);
                    break;
                case "EnableShield2":
                    msgAction = new TimedShieldAbility(type, keyValue, ability);
                    break;
                case "EnableLockTargetAction":
                    msgAction = new SpineLockAbility(type, keyValue, ability);
                    break;
                case "RefillAmmo":
                    msgAction = new HeroAmmoRefillAbility(type, keyValue, ability);
                    break;
                case "Idle":
                    msgAction = new PlayAnimationAbility(type, keyValue, ability);
                    break;
                case "Stand":
                    msgAction = new StandAbility(type, keyValue, ability);
                    break;
                case "Fire":
                    msgAction = new WeaponFireAbility(type, keyValue, ability);
                    break;
                case "PlaySound":
                    msgAction = new PlaySoundAbility(type, keyValue, ability);
                    break;
                // Branch action: runs OnTrue when the named special parameter, read as an int or a
                // float, is greater than zero, and OnFalse otherwise.
                case "AbilityParamBT0":
                    msgAction = new AbilityParamCondition(type, keyValue, ability);
                    break;
                case "OwnerHasControllMultiplier":
                    msgAction = new ConditionalControlAbility(type, keyValue, ability);
                    break;
                case "OwnerHasHSExplosion":
                    msgAction = new ConditionalExplosionAbility(type, keyValue, ability);
                    break;
                case "HasFireDebuff":
                    msgAction = new FireStateBranchAbility(type, keyValue, ability);
                    break;
                case "HasZeroArmor":
                    msgAction = new ArmorBranchAbility(type, keyValue, ability);
                    break;
                case "EventOwnerHasFireDebuff":
                    msgAction = new FireConditionAbility(type, keyValue, ability);
                    break;
                case "ItemIsFirstPickup":
                    msgAction = new BranchAbility(type, keyValue, ability);
                    break;
                // Restores armor by AddAmount on each resolved target whose unit has an ArmorCmp.
                case "AddArmor":
                    msgAction = new AddArmor(type, keyValue, ability);
                    break;
                case "TestArmor":
                    msgAction = new ArmorThresholdAbility(type, keyValue, ability);
                    break;
                case "TestHealth":
                    msgAction = new HealthThresholdAbility(type, keyValue, ability);
                    break;
                case "IncreaseHitEliteDamage":
                    msgAction = new DamageBonusAbility(type, keyValue, ability);
                    break;
                case "GainCoin":
                    msgAction = new CoinBonusAbility(type, keyValue, ability);
                    break;
                case "MirrorForce":
                    msgAction = new BulletSpawnAbility(type, keyValue, ability);
                    break;
                case "PlayExpSound":
                    msgAction = new BulletEffectAbility(type, keyValue, ability);
                    break;
                // Plays the ability sound for "Part" at the position of each resolved unit target.
                case "ActiveAbilitySound":
                    msgAction = new PlayActiveAbilitySound(type, keyValue, ability);
                    break;
                case "InFightting":
                    msgAction = new GameFlagBranchAbility(type, keyValue, ability);
                    break;
                case "WeaponCategory":
                    msgAction = new WeaponCategoryAbility(type, keyValue, ability);
                    break;
                case "SpawnItem":
                    msgAction = new SpawnPrefabAbility(type, keyValue, ability);
                    break;
                case "ShootOnFixedPoint":
                    msgAction = new BulletBurstAbility(type, keyValue, ability);
                    break;
                case "TestAmmo":
                    msgAction = new AmmoRefillAbility(type, keyValue, ability);
                    break;
                case "ERandom":
                    msgAction = new RandomChoiceAbility(type, keyValue, ability);
                    break;
                // Unknown types are not reported here; the null return is the only signal.
                default:
                    break;
            }
            // A new instance is returned on every call, so actions built from one block share no
            // state apart from the ability and the KeyValue objects passed in.
            return msgAction;
        }
    }
}

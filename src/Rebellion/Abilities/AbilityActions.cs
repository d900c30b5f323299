/*
 * Ability actions that are built from KeyValue config and run by the ability system: firing a
 * bullet, fanning new bullets out of existing ones, branching on a comparison, spawning capped
 * thinkers, dealing damage, playing a danmaku pattern and dashing. Each constructor reads its
 * settings through the owning ability (owner) and loads nested child actions where the config has
 * them. Most Execute methods borrow a list from ListPool, fill it with
 * TargetResolver.ResolveTargets, act on the entries and hand the list back to the pool. Actions
 * that hold child lists forward Initialize to every child so nested actions are set up too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using KVLib;
using System.Linq;
using Rebellion.Danmaku;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Fires one bullet from the caster toward the first resolved target.
    /// </summary>
    public sealed class SpawnBullet : AbilityAction2
    {
        private int bulletId;
        private float duration;
        private int damage;

        /// <summary>
        /// Reads the bullet config id, the bullet lifetime and the damage value through the owning
        /// ability.
        /// </summary>
        public SpawnBullet( string name , KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            owner.TryGetInt(kv["BulletId"], ref bulletId);
            owner.TryGetFloat(kv["Duration"], ref duration);
            owner.TryGetInt(kv["Damage"], ref damage);
        }
        public override void Execute(Unit2 target = null)
        {
            var targets = ListPool<AbilityTarget>.Get();

            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);
            // Only the first resolved target is used, and nothing spawns when the resolver finds
            // no target.
            if (targets.Count >= 1) 
            {
                Unit2 targetUnit = targets[0].TargetUnit;
                Unit2 caster = context.GetCasterUnit();
                ModelCmp model = caster.GetSceneComponent<ModelCmp>();

                BulletData i = ConfigManager.Instance.GetBulletData(bulletId);

                // The bullet spawns at the caster's aim transform on the caster's team, using the
                // prefab and id from the bullet config.
                UnitController controller = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(i.Prefab, i.Id, caster.Team, model.AimTransform.position);
                BulletCmp bullet = controller.GetComponent<BulletCmp>();
                controller.Owner = caster;
                bullet.Damage = damage;//Damage
                controller.GetComponent<LifeTimeCmp>().Life = duration;
                var boomerang = controller.GetComponent<BoomerangMove>();
                var dockCmp = caster.GetSceneComponent<BulletDockCmp>();
                
                // The direction runs from the spawned bullet to the centre of the target's body
                // bounds and is passed to StartMoveBullet as the raw difference vector.
                Vector3 direction = targetUnit.GetSceneComponent<ModelCmp>().BodyBounds.center - controller.transform.position;
                bullet.StartMoveBullet(direction);
            }

            // Returns the borrowed list to the pool after the bullet has been launched.
            ListPool<AbilityTarget>.Set(targets);
        }
    }

    /// <summary>
    /// Splits each resolved bullet into a fan of new bullets, optionally aimed at the nearest enemy
    /// and optionally carrying over the source bullet's modifiers.
    /// </summary>
    public sealed class SpreadBullets : AbilityAction2
    {

        private int bulletId = -1;
        private int bulletCount = 1;
        private float angle;
        private float startAngleOffset;
        private float damage;

        private bool randomOffset;
        private float randomOffsetScale;

        /// <summary>
        /// If set, the bullets are aimed at the nearest enemy found by the source bullet's target search.
        /// </summary>
        private bool resetDirection;

        /// <summary>
        /// If need, pop the ordinal modifiers on the source bullet and add them to new bullets
        /// </summary>
        private bool inheritModifier;

        /// <summary>
        /// Reads the settings through the owning ability: Multiple is the bullet count, Angle is
        /// the gap in degrees between neighbouring bullets and StartAngleOff rotates the whole fan.
        /// </summary>
        public SpreadBullets( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            owner.TryGetInt(kv["BulletId"], ref bulletId);
            owner.TryGetInt(kv["Multiple"], ref bulletCount);

            owner.TryGetFloat(kv["Angle"], ref angle);
            owner.TryGetFloat(kv["StartAngleOff"], ref startAngleOffset);
            owner.TryGetFloat(kv["Damage"], ref damage);//can be 0
            owner.TryGetBool(kv["RandomOffset"], ref randomOffset);
            owner.TryGetFloat(kv["RandomOffsetScale"], ref randomOffsetScale);
            owner.TryGetBool(kv["ResetDirection"], ref resetDirection);
            owner.TryGetBool(kv["InheritModifier"], ref inheritModifier);
            
        }
        /// <summary>
        /// Each resolved target is expected to be a bullet unit, since its BulletCmp is read
        /// without a null check.
        /// </summary>
        public override void Execute(Unit2 target = null)
        {
            var targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);
            foreach (var targetInfo in targets)
            {
                BulletCmp sourceBullet = targetInfo.TargetUnit.GetSceneComponent<BulletCmp>();

                //-1 is current bullet

                int TypeID = (bulletId == -1 ? sourceBullet.Data.Id : bulletId);

                BulletData i = ConfigManager.Instance.GetBulletData(TypeID);

                
                // By default the fan is centred on the source bullet's facing, taken from its
                // transform's right axis.
                Vector3 direction = targetInfo.TargetUnit.GetController().transform.right;

                // The nearest-enemy search only runs when the source bullet has a SearchTarget
                // component, and the default facing stays when no enemy is found.
                if(resetDirection == true)
                {
                    var searchTarget = sourceBullet.GetComponent<SearchTarget>();
                    if (searchTarget != null) 
                    {
                        TargetFilter filter = new TargetFilter(TargetTeam.Enemy, UnitKind2.None, TargetFlag.None, UnitKind2.None);
                        var nearest = searchTarget.SearchNereastTarget(filter, null);
                        if(nearest != null)
                        {
                            direction = nearest.GetSceneComponent<ModelCmp>().BodyBounds.center - targetInfo.TargetUnit.GetController().transform.position;
                        }
                    }

                }

                // Centres the fan on the direction. For example, with 5 bullets, an Angle of 10
                // and a facing of 0 degrees, the start angle is 0 - (4 * 10 / 2) = -20, so the
                // bullets go out at -20, -10, 0, 10 and 20 degrees before StartAngleOff is added.
                float startAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg
                - ((bulletCount - 1) * angle / 2);

                startAngle += startAngleOffset;
                Vector3 origin = targetInfo.GetPosition();
                
                // The source bullet's modifiers are read before its ordinal modifier is popped,
                // and they are recreated on each new bullet inside the loop.
                List<Ability2> inheritedModifiers = null;
                if(inheritModifier == true)
                {
                    var modifierCmp = sourceBullet.GetComponent<UnitModifierCmp>();
                    inheritedModifiers = modifierCmp.GetModifiers();
                    modifierCmp.PopOrdinalModifier();
                }
                
                // The source bullet is split at its own position once per target, before any of
                // the new bullets are spawned.
                sourceBullet.GetComponent<BulletExplosionCmp>().Split(sourceBullet.transform.position, false);
                
                for (int i2 = 0; i2 < bulletCount; i2++)
                {
                    float bulletAngle = startAngle + angle * i2;
                    Vector3 spawnPosition = origin;

                    Vector2 randomFactor = Vector2.zero;
                    // Random.Range here gives values from 0.1 to 1. The x value shifts the angle
                    // by (x - 0.5) * Angle / 2; for example, with an Angle of 10 and x = 0.9 the
                    // bullet turns by 0.4 * 5 = 2 degrees.
                    if (randomOffset == true)
                    {
                        randomFactor = new Vector2(UnityEngine.Random.Range(0.1f, 1f), UnityEngine.Random.Range(0.1f, 1f));
                        float in_spread = angle / 2f;
                        float laspread = (randomFactor.x - 0.5f) * in_spread;

                        bulletAngle += laspread;
                    }

                    float Rad = (bulletAngle) * Mathf.Deg2Rad;
                    Vector2 nori = new Vector2(Mathf.Cos(Rad), Mathf.Sin(Rad));

                    nori.Normalize();

                    // randomFactor.y is above zero only when RandomOffset is on. The spawn point
                    // then moves forward along the bullet's own direction by y *
                    // RandomOffsetScale; for example, y = 0.5 with a scale of 2 moves it 1 unit.
                    if (randomFactor.y >0)
                    {
                        Vector2 offset = ((nori * (randomFactor.y) * randomOffsetScale));
                        spawnPosition.x += offset.x;
                        spawnPosition.y += offset.y;
                    }

                    // New bullets join the source bullet's team and use the prefab and id from the
                    // chosen bullet config.
                    UnitController spawned = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(i.Prefab, i.Id, sourceBullet.Team, spawnPosition);

                    BulletCmp newBullet = spawned.GetComponent<BulletCmp>();

                    //Bullet
                    if(inheritModifier == true)
                    {
                        // Each inherited modifier is rebuilt through its own host for the new
                        // bullet, using the host's caster and the modifier's ability key, and
                        // ordinal modifiers are enabled afterwards.
                        var modifierCmp = newBullet.GetComponent<UnitModifierCmp>();

                        foreach (var modifier in inheritedModifiers)
                        {
                            var host = modifier.GetModifierHost();
                            var newModifier = host.CreateModifier(host.GetCaster(), newBullet.Controller.Data, modifier.AbilityKey);

                            modifierCmp.AddModifier(newModifier);
                        }
                        modifierCmp.EnableOrdinalModifier();
                    }

                    // The new bullet takes its owner from the source bullet's controller, its
                    // shadow height from the source bullet, and the configured Damage, which may
                    // be 0.
                    spawned.Owner = sourceBullet.Controller.Owner;
                    newBullet.Damage = damage;
                    newBullet.StartMoveBullet(nori);
                    newBullet.AdjustShadowPosition(sourceBullet.ShadowHeight);
                }
            }

            ListPool<AbilityTarget>.Set(targets);
        }

    }

    /// <summary>
    /// Runs child actions depending on how two values compare
    /// </summary>
    public abstract class CompareBranch : AbilityAction2
    {
        /// <summary>
        /// A branch list stays null unless its key appears in the config, and every run and
        /// Initialize path checks for null before using it.
        /// </summary>
        protected List<AbilityAction2> onGreater;
        protected List<AbilityAction2> onGreaterEqual;
        protected List<AbilityAction2> onEqual;
        protected List<AbilityAction2> onNotEqual;
        protected List<AbilityAction2> onLesser;
        protected List<AbilityAction2> onLesserEqual;

        /// <summary>
        /// Loads the child actions for each of the six comparison keys that is present in the
        /// config.
        /// </summary>
        public CompareBranch( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            KeyValue node = kv["OnGreater"];
            if (node != null)
            {
                onGreater = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onGreater, context);
            }

            node = kv["OnGreaterEqual"];
            if (node != null)
            {
                onGreaterEqual = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onGreaterEqual, context);
            }

            node = kv["OnEqual"];
            if (node != null)
            {
                onEqual = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onEqual, context);
            }

            node = kv["OnNotEqual"];
            if (node != null)
            {
                onNotEqual = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onNotEqual, context);
            }

            node = kv["OnLesser"];
            if (node != null)
            {
                onLesser = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onLesser, context);
            }

            node = kv["OnLesserEqual"];
            if (node != null)
            {
                onLesserEqual = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onLesserEqual, context);
            }
        }

        /// <summary>
        /// One comparison can run several lists. For example, when left and right are both 3,
        /// onEqual runs, then onGreaterEqual, then onLesserEqual. When 5 is compared with 3,
        /// onGreater runs, then onGreaterEqual, then onNotEqual.
        /// </summary>
        protected void RunIntComparison(int left, int right, Unit2 target)
        {
            if (left > right)
            {
                if(onGreater != null)
                {
                    RunActions(onGreater, target);
                }
                if (onGreaterEqual != null)
                {
                    RunActions(onGreaterEqual, target);
                }
                if (onNotEqual != null)
                {
                    RunActions(onNotEqual, target);
                }
            }

            if (left == right)
            {
                if (onEqual != null)
                {
                    RunActions(onEqual, target);
                }
                if (onGreaterEqual != null)
                {
                    RunActions(onGreaterEqual, target);
                }
                if (onLesserEqual != null)
                {
                    RunActions(onLesserEqual, target);
                }
            }

            if (left < right)
            {
                if (onLesser != null)
                {
                    RunActions(onLesser, target);
                }

                if (onLesserEqual != null)
                {
                    RunActions(onLesserEqual, target);
                }
                if (onNotEqual != null)
                {
                    RunActions(onNotEqual, target);
                }
            }
        }

        /// <summary>
        /// Uses a tolerance of 0.01 instead of exact equality. For example, 1.005 against 1.0 gives
        /// a diff of 0.005, which counts as equal. A diff of exactly 0.01 also counts as equal, so
        /// only larger gaps reach the greater or lesser lists.
        /// </summary>
        protected void RunFloatComparison(float left, float right, Unit2 target)
        {
            float diff = left - right;
            if (diff > 0.01f)
            {
                if (onGreater != null)
                {
                    RunActions(onGreater, target);
                }
                if (onGreaterEqual != null)
                {
                    RunActions(onGreaterEqual, target);
                }
                if (onNotEqual != null)
                {
                    RunActions(onNotEqual, target);
                }
            }

            // The three ranges do not overlap, so exactly one group of lists runs for any diff
            // that is not NaN.
            if (diff >= -0.01f && diff <= 0.01f)
            {
                if (onEqual != null)
                {
                    RunActions(onEqual, target);
                }
                if (onGreaterEqual != null)
                {
                    RunActions(onGreaterEqual, target);
                }
                if (onLesserEqual != null)
                {
                    RunActions(onLesserEqual, target);
                }
            }

            if (diff < -0.01f)
            {
                if (onLesser != null)
                {
                    RunActions(onLesser, target);
                }

                if (onLesserEqual != null)
                {
                    RunActions(onLesserEqual, target);
                }
                if (onNotEqual != null)
                {
                    RunActions(onNotEqual, target);
                }
            }
        }


        /// <summary>
        /// Passes the branch's own target unchanged to each child action, in list order.
        /// </summary>
        private void RunActions(List<AbilityAction2> actions, Unit2 target)
        {
            foreach (var i in actions)
            {
                i.Execute(target);
            }
        }

        /// <summary>
        /// Initializes the children of every branch that was configured.
        /// </summary>
        public override void Initialize()
        {
            if(onGreater != null)
            {
                foreach (var i in onGreater)
                {
                    i.Initialize();
                }
            }
            if (onGreaterEqual != null)
            {
                foreach (var i in onGreaterEqual)
                {
                    i.Initialize();
                }
            }
            if (onEqual != null)
            {
                foreach (var i in onEqual)
                {
                    i.Initialize();
                }
            }
            if (onNotEqual != null)
            {
                foreach (var i in onNotEqual)
                {
                    i.Initialize();
                }
            }
            if (onLesser != null)
            {
                foreach (var i in onLesser)
                {
                    i.Initialize();
                }
            }
            if (onLesserEqual != null)
            {
                foreach (var i in onLesserEqual)
                {
                    i.Initialize();
                }
            }
        }
    }

    /// <summary>
    /// Creates a thinker unit at each target position and attaches a named modifier to it for a set
    /// duration, with an optional cap on how many thinkers using the same modifier name can be
    /// alive at once.
    /// </summary>
    public sealed class SpawnThinker : AbilityAction2
    {
        private string modifierName;
        private float duration;

        /// <summary>
        /// These dictionaries are static, so every SpawnThinker instance shares the limit and the
        /// live count for a given modifier name.
        /// </summary>
        private static Dictionary<string, int> totalLimits = new Dictionary<string, int>();
        private static Dictionary<string, int> activeCounts = new Dictionary<string, int>();
        /// <summary>
        /// When several actions use the same modifier name, the first TotalLimitCount to be read
        /// stays in place and later values are ignored. A missing ModifierName is logged as an
        /// error.
        /// </summary>
        public SpawnThinker( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            if (!owner.TryGetString(kv["ModifierName"], ref modifierName))
            {
                Debug.LogError("No ModifierName");
            }
            else
            {
                int limit = -1;
                if (owner.TryGetInt(kv["TotalLimitCount"], ref limit))
                {
                    if (totalLimits.ContainsKey(modifierName) == false)
                    {
                        totalLimits[modifierName] = limit;
                    }
                }
            }

            owner.TryGetFloat(kv["Duration"], ref duration);
            
        }

        /// <summary>
        /// Passed to InitThinker as the destroy callback. It lowers the live count so a capped
        /// modifier name can spawn again.
        /// </summary>
        private void OnThinkerDestroyed(Unit2 thinker)
        {
            if (activeCounts.ContainsKey(modifierName))
            {
                activeCounts[modifierName] -= 1;
            }
            
        }

        /// <summary>
        /// Thinkers are spawned at the resolved positions with the caster as their creator.
        /// </summary>
        public override void Execute(Unit2 target = null)
        {
            var targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);

            Unit2 caster = context.GetCasterUnit();
            
            foreach (var targetInfo in targets)
            {
                // Only modifier names that have a limit are counted. For example, with a limit of
                // 2, the first two spawns raise the count to 1 and then 2, and later targets are
                // skipped until a thinker is destroyed.
                if(totalLimits.ContainsKey(modifierName))
                {
                    int limit = totalLimits[modifierName];

                    if (activeCounts.ContainsKey(modifierName))
                    {
                        if(activeCounts[modifierName] >= limit)
                        {
                            continue;
                        }
                        else
                        {
                            activeCounts[modifierName] += 1;
                        }
                    }
                    else
                    {
                        activeCounts.Add(modifierName, 1);
                    }
                }


                // The thinker is created first, then the modifier is built from the owning ability
                // with the thinker as its parent, and finally the thinker is initialised with the
                // duration and the destroy callback.
                Vector2 position = targetInfo.GetPosition();
                Unit2 thinker = UnitSpawnMgr.Instance.CreateThinker(caster, position);
                var modifier = owner.CreateModifier(caster, thinker, modifierName);
                UnitSpawnMgr.Instance.InitThinker(thinker, modifier, duration, OnThinkerDestroyed);
            }

            ListPool<AbilityTarget>.Set(targets);
        }
    }

    /// <summary>
    /// Applies damage to each resolved target, adding a fire bonus or a critical multiplier
    /// depending on the damage kind, and runs OnKill child actions when a target's health ends at
    /// or below zero.
    /// </summary>
    public sealed class DealDamage : AbilityAction2
    {
        private int damage;
        private DamageKind damageType;
        private HealthOp healthOp;
        private List<AbilityAction2> onKill;

        /// <summary>
        /// Block armor
        /// </summary>
        private bool ignoreArmor;
        /// <summary>
        /// Couldn't set to be crtical
        /// </summary>
        private bool noCrit;

        /// <summary>
        /// The damage kind defaults to Normal and the health operation defaults to Const. Numeric
        /// and boolean settings are read only when the action has an owning ability.
        /// </summary>
        public DealDamage( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            damageType = DamageKind.Normal;
            healthOp = HealthOp.Const;

            KeyValue typeNode = kv["Type"];
            if(typeNode != null)
            {
                damageType = TargetResolver.ParseDamageType(typeNode.Value);
            }

            KeyValue healthOpNode = kv["HealthOp"];
            if(healthOpNode != null)
            {
                healthOp = TargetResolver.ParseHealthOperation(healthOpNode.Value);
            }

            if(owner != null)
            {
                owner.TryGetInt(kv["Damage"], ref damage);
                owner.TryGetBool(kv["IgnoreArmor"], ref ignoreArmor);
                owner.TryGetBool(kv["NoCrit"], ref noCrit);
            }
            

            KeyValue onKillNode = kv["OnKill"];
            if (onKillNode != null)
            {
                onKill = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onKillNode, onKill, context);
            }
        }

        /// <summary>
        /// for wepon, set damage in out side
        /// </summary>
        public void SetDamage(int value)
        {
            damage = value;
        }

        /// <summary>
        /// The bonus and the critical roll are worked out once per Execute and then shared by every
        /// target.
        /// </summary>
        public override void Execute(Unit2 target = null)
        {
            var targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);
            float multiplier = 1;

            Unit2 caster = context.GetCasterUnit();

            bool isCritical = false;

            int bonusDamage = 0;
            // Poison damage gets neither a fire bonus nor a critical hit.
            if ((damageType & DamageKind.Poison) == 0)
            {
                // Fire adds a flat bonus from the caster's PrimaryStats. For example, a Damage of
                // 20 and a Bonus of 50 give 20 * 0.5 = 10 extra, so the Const amount becomes 30.
                // The multiplier is then reset to 1, so fire damage never carries critical extra.
                if ((damageType & DamageKind.Fire) != 0)
                {
                    PrimaryStats stats = context.GetCasterUnit().FindComponent<PrimaryStats>();
                    if(stats != null)
                    {
                        multiplier = stats.Bonus / 100f;

                        bonusDamage = (int)(damage * multiplier);
                    }
                    multiplier = 1;
                }
                else
                {
                    // The critical check happens only when the caster has a CritCmp. It passes on
                    // a successful roll or when the Critical flag is already set, and NoCrit
                    // cancels it. For example, a crit multiplier of 150 gives 1.5.
                    var CritCmp = caster.GetSceneComponent<CritCmp>();
                    if (CritCmp)
                    {
                        if (CritCmp.IsCritical(true)|| ( damageType & DamageKind.Critical) !=0)
                        {
                            if(noCrit == false)
                            {
                                isCritical = true;
                                multiplier *= CritCmp.GetCritMultiplier() / 100f;
                            }
                        }
                    }
                }
            }

            // Targets without a unit, and units without a HurtBaseCmp, are skipped.
            foreach (var targetInfo in targets)
            {
                if (targetInfo.TargetUnit != null)
                {
                    HurtBaseCmp hurt = targetInfo.TargetUnit.GetSceneComponent<HurtBaseCmp>();

                    if (hurt)
                    {
                        bool applyAilments = true;
                        // Poison does not apply ailments and gets IgnoreArmor added, while Fire
                        // gets ArmorAddOne added to the damage kind.
                        if ((damageType & DamageKind.Poison) != 0)
                        {
                            applyAilments = false;
                            damageType |= DamageKind.IgnoreArmor; //Add IgnoreArmor for Poison
                        }

                        if ((damageType & DamageKind.Fire) != 0)
                        {
                            damageType |= DamageKind.ArmorAddOne; //Add ArmorAddOne for Fire
                        }

                        int amount = 0;
                        // Const uses the flat damage plus any fire bonus. MaxPercent treats Damage
                        // as a percentage of the target's maximum health; for example, 10 against
                        // a maximum of 250 gives 25, with no fire bonus added.
                        if (healthOp == HealthOp.Const)
                        {
                            amount = damage + bonusDamage;
                        }
                        else if (healthOp == HealthOp.MaxPercent)
                        {
                            var targetHealth = targetInfo.TargetUnit.FindComponent<Health2>();
                            amount = (int)(damage / 100f * targetHealth.Max);
                        }

                        // The second value is the critical extra. For example, an amount of 20
                        // with a multiplier of 1.5 gives (int)(20 * 0.5) = 10, and it is 0
                        // whenever the multiplier is 1. The Critical flag is added only when the
                        // roll succeeded.
                        DamageInfo damageInfo = new DamageInfo(amount, (int)(amount * (multiplier - 1)), false,
                        (DamageKind)((int)(damageType)
                        | ((isCritical == true) ? ((int)DamageKind.Critical) : 0)), applyAilments //ApplyAilments
                        );

                        if(ignoreArmor == true)
                        {
                            damageInfo.DamageType |= DamageKind.IgnoreArmor; //IgnoreArmor
                        }

                        hurt.TakeDamage(caster, damageInfo);

                        // Health is checked after TakeDamage, so OnKill runs only when this hit
                        // left the target at or below zero.
                        var health = targetInfo.TargetUnit.FindComponent<Health2>();

                        if (health != null)
                        {
                            if (health.Current <= 0)
                            {
                                if (onKill != null)
                                {
                                    foreach (var i in onKill)
                                    {
                                        i.Execute(target);
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }

            ListPool<AbilityTarget>.Set(targets);
        }

        /// <summary>
        /// Initializes the OnKill child actions, if any were configured.
        /// </summary>
        public override void Initialize()
        {
            if (onKill != null)
            {
                foreach (var i in onKill)
                {
                    i.Initialize();
                }
            }
        }
    }


    /// <summary>
    /// Starts the danmaku pattern with the configured index on the caster's DanmakuCmp, without
    /// resolving any targets.
    /// </summary>
    public class PlayDanmaku : AbilityAction2
    {

        private int danmakuIndex;
        public PlayDanmaku( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            owner.TryGetInt(kv["DanmakuIndex"], ref danmakuIndex);
        }

        public override void Execute(Unit2 target = null)
        {
            context.GetCasterUnit().GetSceneComponent<DanmakuCmp>().Play(danmakuIndex);
        }
    }

    /// <summary>
    /// Moves the caster at a fixed speed for a fixed time and runs the OnDashEnd child actions when
    /// the dash finishes.
    /// </summary>
    public sealed class Dash : AbilityAction2
    {
        private float speed;
        private float duration;

        private List<AbilityAction2> onDashEnd;
        /// <summary>
        /// Any two of Speed, Distance and Duration decide the third. For example, a Speed of 10 and
        /// a Distance of 5 give a Duration of 0.5, while a Distance of 6 and a Duration of 2 with
        /// no Speed give a Speed of 3.
        /// </summary>
        public Dash( string name, KeyValue kv, AbilityBase ability)
        : base( name,  kv, ability)
        {
            if (owner.TryGetFloat(kv["Speed"], ref speed))
            {
                float distance = 0;
                if (owner.TryGetFloat(kv["Distance"], ref distance))
                {
                    duration = distance / speed;
                }
                else
                {
                    owner.TryGetFloat(kv["Duration"], ref duration);
                }
            }
            else
            {
                float distance = 0;
                owner.TryGetFloat(kv["Distance"], ref distance);
                owner.TryGetFloat(kv["Duration"], ref duration);
                speed = (distance / duration);
            }
            


            KeyValue node = kv["OnDashEnd"];
            if(node != null)
            {
                onDashEnd = new List<AbilityAction2>();
                TargetResolver.LoadComponents(node, onDashEnd, context);
            }
        }

        /// <summary>
        /// Does nothing when the caster has no MovementCmp.
        /// </summary>
        public override void Execute(Unit2 target = null)
        {
            Unit2 caster = context.GetCasterUnit();
            MovementCmp movement = caster.GetSceneComponent<MovementCmp>();
            if (!movement)
            {
                return;
            }
            // The callback runs the OnDashEnd actions with the original target whatever its
            // success flag says.
            movement.Dash(speed, duration, delegate (bool Succe)
            {
                if (onDashEnd != null)
                {
                    foreach (var i in onDashEnd)
                    {
                        i.Execute(target);
                    }
                }
            });
        }


        /// <summary>
        /// Initializes the OnDashEnd child actions, if any were configured.
        /// </summary>
        public override void Initialize()
        {
            if (onDashEnd != null)
            {
                foreach (var i in onDashEnd)
                {
                    i.Initialize();
                }
            }
        }
    }
}

/*
 * Turns ability configuration strings into enum values and into lists of ability targets.
 * ResolveTargets looks at the shape of a target entry and picks one of three routes. A plain value
 * names a single target, a ScriptSelectTargets block calls a static method found by reflection,
 * and any other block runs an area search built from its keys. Units and positions come from the
 * AbilityBase passed in, so callers must have filled its caster, target, point and last unit
 * beforehand. The Parse helpers look names up in static tables; most fall back to a default or log
 * an error on unknown names.
 */
using KVLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Parses ability configuration values and resolves ability targets.
    /// </summary>
    public static class TargetResolver
    {
        /// <summary>
        /// Mapping unit type name to enum
        /// </summary>
        private static Dictionary<string, UnitKind2> _typeMapping = new Dictionary<string, UnitKind2>()
        {
            { "TARGET_TYPE_HERO", UnitKind2.Hero },

            { "TARGET_TYPE_CREEP", UnitKind2.Creep },

            { "TARGET_TYPE_DESTRUCTIBLE", UnitKind2.Destructible },

            { "TARGET_TYPE_PET", UnitKind2.Pet },

            { "TARGET_TYPE_BULLET", UnitKind2.Bullet },

            { "TARGET_TYPE_NONE", UnitKind2.None },

            { "TARGET_TYPE_ALL", UnitKind2.All },

            { "TARGET_TYPE_CREEP_BOSS", UnitKind2.Creep | UnitKind2.BossOrgan },

            { "TARGET_TYPE_LIVING", UnitKind2.Hero | UnitKind2.Creep | UnitKind2.Pet | UnitKind2.Destructible | UnitKind2.BossOrgan }
        };

        /// <summary>
        /// Mapping unit team name to enum.
        /// </summary>
        private static Dictionary<string, TargetTeam> _teamMapping = new Dictionary<string, TargetTeam>()
        {
            { "TARGET_TEAM_ENEMY", TargetTeam.Enemy },

            { "TARGET_TEAM_FRIEND", TargetTeam.Friend },

            { "TARGET_TEAM_NONE", TargetTeam.None },

            { "TARGET_TEAM_BOTH", TargetTeam.Both }
        };

        /// <summary>
        /// Mapping unit flag name to enum.
        /// </summary>
        private static Dictionary<string, TargetFlag> _flagMapping = new Dictionary<string, TargetFlag>()
        {
            { "TARGET_FLAG_MELEE", TargetFlag.Melee },

            { "TARGET_FLAG_RANGED", TargetFlag.Ranged },

            { "TARGET_FLAG_SUMMON", TargetFlag.Summon },

            { "TARGET_FLAG_NONE", TargetFlag.None },

            { "TARGET_FLAG_ALL", TargetFlag.All }
        };

        /// <summary>
        /// Mapping behavior priority name to enum.
        /// </summary>
        private static Dictionary<string, ActionMode> _behaviorPriorityMapping = new Dictionary<string, ActionMode>()
        {
            { "PRIORITY_LOW", ActionMode.Low },

            { "PRIORITY_NORMAL", ActionMode.Normal },

            { "PRIORITY_HIGH", ActionMode.High }
        };

        /// <summary>
        /// Mapping bulletType name to enum.
        /// </summary>
        private static Dictionary<string, BulletFlags> _bulletTypeMapping = new Dictionary<string, BulletFlags>()
        {
            { "BULLET_TYPE_FIRE", BulletFlags.Fire },

            { "BULLET_TYPE_ICE", BulletFlags.Ice },

            { "BULLET_TYPE_POISON", BulletFlags.Poison }
        };

        /// <summary>
        /// Mapping modifier attribute name to enum.
        /// </summary>
        private static Dictionary<string, AbilityAttribute> _modifierAttributeMapping = new Dictionary<string, AbilityAttribute>()
        {
            { "MODIFIER_ATTRIBUTE_FIRE", AbilityAttribute.Fire },

            { "MODIFIER_ATTRIBUTE_ICE", AbilityAttribute.Ice },

            { "MODIFIER_ATTRIBUTE_POISON", AbilityAttribute.Poison },

            { "MODIFIER_ATTRIBUTE_PIERCE", AbilityAttribute.Pierce },

            { "MODIFIER_ATTRIBUTE_CHAINING", AbilityAttribute.Chaining },

            { "MODIFIER_ATTRIBUTE_BOUNCE", AbilityAttribute.Bounce }
        };

        /// <summary>
        /// Mapping modifier target type to enum.
        /// </summary>
        private static Dictionary<string, global::Rebellion.Abilities.ModifierTarget> _modifierTargetMapping = new Dictionary<string, global::Rebellion.Abilities.ModifierTarget>()
        {
            { "MODIFIER_TARGET_UNIT", global::Rebellion.Abilities.ModifierTarget.Unit },

            { "MODIFIER_TARGET_BULLET", global::Rebellion.Abilities.ModifierTarget.Bullet },

            { "MODIFIER_TARGET_ITEM", global::Rebellion.Abilities.ModifierTarget.Item },
        };

        /// <summary>
        /// Mapping damage type name to enum.
        /// </summary>
        private static Dictionary<string, DamageKind> _damageTypeMapping = new Dictionary<string, DamageKind>()
        {
            { "DAMAGE_TYPE_NORMAL", DamageKind.Normal },

            { "DAMAGE_TYPE_POISON", DamageKind.Poison },

            { "DAMAGE_TYPE_FIRE", DamageKind.Fire },

            { "DAMAGE_TYPE_CRITICAL", DamageKind.Critical },

            { "DAMAGE_TYPE_POISONADD", DamageKind.PoisonAdd },

            { "DAMAGE_TYPE_ICEADD", DamageKind.IceAdd }
        };

        /// <summary>
        /// Mapping health operation name to enum.
        /// </summary>
        private static Dictionary<string, HealthOp> _healthModifyTypeMapping = new Dictionary<string, HealthOp>()
        {
            { "HEALTH_OP_CONST", HealthOp.Const },

            { "HEALTH_OP_MAX_PERCENT", HealthOp.MaxPercent }
        };

        /// <summary>
        /// Utility method to instance a list of behavior from classname in config file.
        /// </summary>
        public static void LoadComponents(KeyValue cfg, List<AbilityAction2> scripts, AbilityBase ability)
        {
            // One behavior is created per child, keyed by the child's key. A null result from
            // Create is skipped, so unrecognized entries leave no gap in scripts.
            foreach (var item in cfg.Children)
            {
                // The child itself is passed as the behavior's configuration, together with the
                // owning ability.
                var behavior = AbilityAction2.Create(item.Key, item, ability);
                if (behavior != null)
                {
                    scripts.Add(behavior);
                }
            }
        }

        /// <summary>
        /// Fills targets from a target configuration entry. currentTarget, when given, overrides
        /// the ability's own target for "TARGET". Example: a leaf value "CASTER" yields one target
        /// holding ability.GetCasterUnit().
        /// </summary>
        public static void ResolveTargets(List<AbilityTarget> targets, KeyValue cfg, Ability3 caster, 
                                      AbilityBase ability, Unit2 currentTarget = null)
        {
            // Previous contents are always discarded, including when no target is found.
            targets.Clear();
            if (cfg != null)
            {
                // A leaf value names a single target. A null result (for example "PET" without a
                // hero unit) leaves the list empty.
                if (!cfg.HasChildren)
                {
                    var target = ParseSelectTargetType(cfg.Value, ability, currentTarget);
                    if (target != null)
                    {
                        targets.Add(target);
                    }
                }
                else
                {
                    // The presence of a ScriptSelectTargets child chooses the reflective route
                    // over the area search.
                    var script = cfg["ScriptSelectTargets"];
                    if (script != null)
                    {
                        GetTargetsByScript(targets, script, caster, ability, currentTarget);
                    }
                    else
                    {
                        GetTargetsByArea(targets, cfg, caster, ability, currentTarget);
                    }
                }
            }
            else
            {
                // With no configuration, the empty string falls to the default case, so the caster
                // becomes the only target.
                targets.Add(ParseSelectTargetType("", ability, currentTarget));
            }
        }

        private static void GetTargetsByScript(List<AbilityTarget> targets, KeyValue cfg, Ability3 caster, 
                                               AbilityBase ability, Unit2 selectTarget)
        {
            // The class is looked up only inside the namespace of SelectTargets. A missing class
            // or method returns silently and leaves targets empty.
            var nameSpace = typeof(SelectTargets).Namespace;
            var className = cfg["Class"].Value;
            var functionName = cfg["Function"].Value;
            var selectTargetsType = Type.GetType(nameSpace + "." + className);
            if (selectTargetsType == null)
            {
                return;
            }
            // GetMethod by name finds a public method; it is invoked below with a null instance,
            // so it must be static.
            var methodInfo = selectTargetsType.GetMethod(functionName);
            if (methodInfo == null)
            {
                return;
            }
            // The invoked method must accept (targets, cfg, caster, ability, Unit2) in this order
            // and fill targets itself; cfg here is the ScriptSelectTargets block.
            List<object> paraList = new List<object> { targets, cfg, caster, ability };
            Unit2 target = null;
            // The optional Target key is resolved like a leaf target and passed as the fifth
            // argument. Without it, or when it resolves to nothing, null is passed.
            var targetCfg = cfg["Target"];
            if (targetCfg != null)
            {
                var parsedTarget = ParseSelectTargetType(targetCfg.Value, ability, selectTarget);
                target = parsedTarget != null ? parsedTarget.TargetUnit : null;
            }
            paraList.Add(target);
            methodInfo.Invoke(null, paraList.ToArray());
        }

        /// <summary>
        /// Area or filtered selection. The filter values start as None, and the center starts at
        /// the origin with no radius. Each recognized child overwrites its value, so a repeated key
        /// keeps the last one.
        /// </summary>
        private static void GetTargetsByArea(List<AbilityTarget> targets, KeyValue cfg, 
                                             Ability3 caster, AbilityBase ability, Unit2 selectTarget)
        {
            var team = TargetTeam.None;
            var unitType = UnitKind2.None;
            var excludeUnitType = UnitKind2.None;
            var flag = TargetFlag.None;
            var center = UnityEngine.Vector3.zero;
            AbilityTarget centerTarget = null;
            var radius = 0f;
            var haveRadius = false;
            // Unrecognized keys are ignored.
            foreach (var item in cfg.Children)
            {
                switch (item.Key)
                {
                    case "Teams":
                        team = ParseTeam(item.Value);
                        break;
                    case "Types":
                        unitType = ParseTypes(item.Value);
                        break;
                    case "ExcludeTypes":
                        excludeUnitType = ParseTypes(item.Value);
                        break;
                    case "Flags":
                        flag = ParseFlags(item.Value);
                        break;
                    case "Center":
                        // A "BULLET" center takes the last unit's transform position but leaves
                        // centerTarget null. Without a Radius key, such a block therefore produces
                        // a point target rather than a unit target.
                        if (string.Equals(item.Value, "BULLET", StringComparison.Ordinal))
                        {
                            var bullet = ability.GetLastUnit().GetController();
                            center = bullet.transform.position;
                        }
                        else
                        {
                            centerTarget = ParseSelectTargetType(item.Value, ability, selectTarget);
                            if (centerTarget != null)
                            {
                                center = (UnityEngine.Vector3)centerTarget.GetPosition();
                            }
                        }
                        break;
                    case "Radius":
                        // "ROOM" is stored as a radius of -1 and passed through to
                        // FindUnitsOfArea. Other values are first resolved through the ability's
                        // parameter reader. If it does not supply a value, the entry's own float
                        // is used.
                        if (string.Equals(item.Value, "ROOM", StringComparison.Ordinal))
                        {
                            radius = -1;
                        }
                        else if (!ability.GetParamReader().TryGetFloat(item, ref radius))
                        {
                            radius = item.GetFloat();
                        }
                        haveRadius = true;
                        break;
                }
            }
            // Team filtering is relative to the team of the ability's caster unit.
            var simuatedCaster = ability.GetCasterUnit().Team;
            // With any Radius key, every unit found around the center that passes the team, type,
            // flag and excluded-type filter is added, and the method returns.
            if (haveRadius)
            {
                // The search list is borrowed from a pool and released after its units are copied,
                // so targets holds no reference to it.
                var nearUnits = Utils.ListPool<Unit2>.Get();
                UnitSpawnMgr.Instance.FindUnitsOfArea(nearUnits, (UnityEngine.Vector2)center, radius, simuatedCaster,
                    new TargetFilter(team, unitType, flag, excludeUnitType));
                foreach (var unit in nearUnits)
                {
                    targets.Add(new AbilityTarget(unit));
                }
                Utils.ListPool<Unit2>.Release(nearUnits);
                return;
            }
            // Without a radius, a unit center is added only if it passes the filter. Excluded
            // types are not applied here, and the method returns even if the unit is rejected.
            if (centerTarget != null && centerTarget.TargetUnit != null)
            {
                if (new TargetFilter(team, unitType, flag, UnitKind2.None).IsTargetType(simuatedCaster, centerTarget.TargetUnit))
                {
                    targets.Add(centerTarget);
                }
                return;
            }
            // Otherwise a point target at the center is added; with no Center key this is the
            // origin.
            targets.Add(new AbilityTarget((UnityEngine.Vector2)center));
        }

        /// <summary>
        /// Maps a target name to one AbilityTarget read from the ability. Any unlisted name,
        /// including the empty string, falls back to the caster. Only "PET" can return null.
        /// </summary>
        private static AbilityTarget ParseSelectTargetType(string targetType, AbilityBase ability, Unit2 currentOwner)
        {
            switch (targetType)
            {
                // currentOwner, when supplied, wins over the ability's stored target.
                case "TARGET":
                    if (currentOwner != null)
                    {
                        return new AbilityTarget(currentOwner);
                    }
                    return new AbilityTarget(ability.GetTargetUnit());
                case "CASTER":
                    return new AbilityTarget(ability.GetCasterUnit());
                case "POINT":
                    return new AbilityTarget((UnityEngine.Vector2)ability.GetTargetPosition());
                case "OWNER":
                    return new AbilityTarget(ability.GetAuxUnit());
                case "OWNEROWNER":
                    return new AbilityTarget(ability.GetAuxUnit().Owner);
                case "BULLET":
                    return new AbilityTarget(ability.GetLastUnit());
                // Only a Hero caster can yield a pet. The hero's HeroCmp must hold a HeroUnit,
                // otherwise the result is null.
                case "PET":
                    var caster = ability.GetCasterUnit();
                    if (caster.Kind == UnitKind2.Hero)
                    {
                        var guider = caster.GetSceneComponent<HeroCmp>();
                        if (guider.HeroUnit == null)
                        {
                            return null;
                        }
                        return new AbilityTarget(guider.HeroUnit);
                    }
                    return null;
                case "GAME":
                    return new AbilityTarget(GameController.Instance.PlayerHeroEntity);
                // Unrecognized names resolve to the caster rather than failing.
                default:
                    return new AbilityTarget(ability.GetCasterUnit());
            }
        }

        /// <summary>
        /// Resolves a configured center name to a 2D position; a null cfg uses the default case.
        /// </summary>
        public static UnityEngine.Vector2 ResolvePoint(KeyValue cfg, AbilityBase ability, Unit2 currentOwner)
        {
            if (cfg != null)
            {
                return ParseCenterType(cfg.Value, ability, currentOwner);
            }
            return ParseCenterType("", ability, currentOwner);
        }

        /// <summary>
        /// Same names as ParseSelectTargetType, but returns controller transform positions instead
        /// of targets.
        /// </summary>
        private static UnityEngine.Vector2 ParseCenterType(string targetType, AbilityBase ability, Unit2 selectTarget)
        {
            switch (targetType)
            {
                case "TARGET":
                    if (selectTarget != null)
                    {
                        return selectTarget.GetController().transform.position;
                    }
                    return ability.GetTargetUnit().GetController().transform.position;
                case "CASTER":
                    return ability.GetCasterUnit().GetController().transform.position;
                case "POINT":
                    return (UnityEngine.Vector2)ability.GetTargetPosition();
                case "BULLET":
                    return ability.GetLastUnit().GetController().transform.position;
                case "OWNER":
                    return ability.GetAuxUnit().GetController().transform.position;
                // Unlisted names, including the empty string, use the aux unit's position, the
                // same as "OWNER".
                default:
                    return ability.GetAuxUnit().GetController().transform.position;
            }
        }

        /// <summary>
        /// Unlike the other parsers, this uses the dictionary indexer, so an unknown or null team
        /// name throws instead of falling back.
        /// </summary>
        public static TargetTeam ParseTeam(string target)
        {
            return _teamMapping[target];
        }

        /// <summary>
        /// Accepts several names joined by '|', trims each and ORs their flags together. Example:
        /// "TARGET_TYPE_HERO | TARGET_TYPE_PET" gives Hero | Pet. An unknown part is logged and
        /// skipped; an empty string logs one error and returns None.
        /// </summary>
        public static UnitKind2 ParseTypes(string target)
        {
            var type = UnitKind2.None;
            foreach (var item in target.Split('|'))
            {
                UnitKind2 toAdd;
                if (_typeMapping.TryGetValue(item.Trim(), out toAdd))
                {
                    type |= toAdd;
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Invalid unit type {0}", item);
                }
            }
            return type;
        }

        /// <summary>
        /// Same '|'-separated, trimmed, OR-combining rule as ParseTypes, with unknown parts logged
        /// and skipped.
        /// </summary>
        public static TargetFlag ParseFlags(string target)
        {
            var flag = TargetFlag.None;
            foreach (var item in target.Split('|'))
            {
                TargetFlag toAdd;
                if (_flagMapping.TryGetValue(item.Trim(), out toAdd))
                {
                    flag |= toAdd;
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Invalid flag {0}", item);
                }
            }
            return flag;
        }

        /// <summary>
        /// Exact match only; anything else yields AbilityBehavior.None.
        /// </summary>
        public static AbilityBehavior ParseBehavior(string target)
        {
            switch (target)
            {
                case "BEHAVIOR_TARGET":
                    return AbilityBehavior.Target;
                case "BEHAVIOR_POINT":
                    return AbilityBehavior.Point;
                case "BEHAVIOR_NO_TARGET":
                    return AbilityBehavior.NoTarget;
                case "BEHAVIOR_PASSIVE":
                    return AbilityBehavior.Passive;
            }
            return AbilityBehavior.None;
        }

        /// <summary>
        /// Unknown names fall back to AttachOrigin, the same value as "ATTACH_ORIGIN".
        /// </summary>
        public static AttachMode ParseAttachMode(string target)
        {
            switch (target)
            {
                case "FOLLOW_ORIGIN":
                    return AttachMode.FollowOrigin;
                case "ATTACH_ORIGIN":
                    return AttachMode.AttachOrigin;
                case "FOLLOW_MODEL_CENTER":
                    return AttachMode.FollowModelCenter;
            }
            return AttachMode.AttachOrigin;
        }

        /// <summary>
        /// Unknown priority names default to ActionMode.Normal.
        /// </summary>
        public static ActionMode ParsePriority(string target)
        {
            ActionMode priority;
            if (_behaviorPriorityMapping.TryGetValue(target, out priority))
            {
                return priority;
            }
            return ActionMode.Normal;
        }

        /// <summary>
        /// Unknown bullet types default to BulletFlags.Normal.
        /// </summary>
        public static BulletFlags ParseBulletType(string target)
        {
            BulletFlags bulletType;
            if (_bulletTypeMapping.TryGetValue(target, out bulletType))
            {
                return bulletType;
            }
            return BulletFlags.Normal;
        }

        /// <summary>
        /// '|'-separated attributes are trimmed and combined with OR. Example:
        /// "MODIFIER_ATTRIBUTE_FIRE|MODIFIER_ATTRIBUTE_PIERCE" gives Fire | Pierce.
        /// </summary>
        public static AbilityAttribute ParseModifierAttributes(string target)
        {
            var atrribute = AbilityAttribute.None;
            foreach (var item in target.Split('|'))
            {
                AbilityAttribute toAdd;
                if (_modifierAttributeMapping.TryGetValue(item.Trim(), out toAdd))
                {
                    atrribute |= toAdd;
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Invalid attribute type {0}", item);
                }
            }
            return atrribute;
        }

        /// <summary>
        /// Exact, case-sensitive lookup of the whole string in _modifierTargetMapping; no '|'
        /// combining.
        /// </summary>
        public static global::Rebellion.Abilities.ModifierTarget ParseModifierTarget(string target)
        {
            var modifierTarget = global::Rebellion.Abilities.ModifierTarget.Unit;
            _modifierTargetMapping.TryGetValue(target, out modifierTarget);
            return modifierTarget;
        }

        /// <summary>
        /// Exact, case-sensitive lookup of the whole string in _damageTypeMapping.
        /// </summary>
        public static DamageKind ParseDamageType(string target)
        {
            var type = DamageKind.Normal;
            _damageTypeMapping.TryGetValue(target, out type);
            return type;
        }

        /// <summary>
        /// Exact, case-sensitive lookup of the whole string in _healthModifyTypeMapping.
        /// </summary>
        public static HealthOp ParseHealthOperation(string target)
        {
            var opereate = HealthOp.Const;
            _healthModifyTypeMapping.TryGetValue(target, out opereate);
            return opereate;
        }

        /// <summary>
        /// Only "true" in any letter case returns true. Every other value, including null or "1",
        /// returns false.
        /// </summary>
        public static bool ParseBool(string target)
        {
            if (string.Equals(target, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}

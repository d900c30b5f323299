/*
 * Adds bonus damage to the shared DamageInfo in the ability context when a resolved unit target
 * matches configured enemy types. The Type key holds a '|'-separated list of NORMAL, ELITE and
 * BOSS. Op picks a flat or percentage bonus, and Damage sets its size. Creeps match by comparing
 * each configured type to their creep data's EliteType. Boss and BossOrgan units match only a BOSS
 * entry. The bonus goes onto context.Modifiers.Data["Damage"], so it accumulates once for each
 * matching target.
 */
using KVLib;

using Utils;

namespace Rebellion.Abilities
{
    public class DamageBonusAbility : AbilityAction2
    {
        /// <summary>
        /// Starts empty, so without a Type key no target ever matches and Execute changes nothing.
        /// </summary>
        private EnemyType[] enemyTypes = new EnemyType[0];
        
        /// <summary>
        /// Defaults to a flat bonus when Op is missing or unmatched.
        /// </summary>
        private AbilityOperation operation = AbilityOperation.Bonus;
        
        private float damage;
        
        public DamageBonusAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            var kv = data["Type"];
            if (kv != null)
            {
                // For example, "ELITE|BOSS" yields two entries. A token not matched below leaves
                // its slot at the enum's default value.
                var types = kv.Value.Split('|');
                enemyTypes = new EnemyType[types.Length];

                for (var i = 0; i < types.Length; i++)
                {
                    switch (types[i])
                    {
                        case "NORMAL":
                            enemyTypes[i] = EnemyType.Normal;
                            break;
                        case "ELITE":
                            enemyTypes[i] = EnemyType.Elite;
                            break;
                        case "BOSS":
                            enemyTypes[i] = EnemyType.Boss;
                            break;
                    }
                }
            }

            kv = data["Op"];
            if (kv != null)
            {
                switch (kv.Value)
                {
                    case "BONUS":
                        operation = AbilityOperation.Bonus;
                        break;
                    case "BONUSP_ERCENT":
                        operation = AbilityOperation.BonusPercent;
                        break;
                }
            }

            ValueReader.ReadFloat(data["Damage"],ref damage);
        }

        public override void Execute(Unit2 target = null)
        {
            var operatorHashSet = ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(operatorHashSet,targetData, owner, context, target);
        
            foreach (var op in operatorHashSet)
            {
                // Only unit targets are examined.
                if (op.Kind == AbilityTarget.TargetKind.Unit)
                {
                    var unit = op.TargetUnit;
                    if (unit.Kind == UnitKind2.Creep)
                    {
                        // Creep data is looked up by the unit's Rank, and its EliteType integer is
                        // compared with the enum's numeric value.
                        var creepData = ConfigManager.Instance.GetCreepData(unit.Rank);
                        for (int i = 0; i < enemyTypes.Length; i++)
                        {
                            if ((int) enemyTypes[i] == creepData.EliteType)
                            {
                                var damageInfo = context.Modifiers.Data["Damage"] as DamageInfo;

                                switch (operation)
                                {
                                    case AbilityOperation.Bonus:
                                        damageInfo.BonusValue += damage;
                                        break;
                                    case AbilityOperation.BonusPercent:
                                        // Damage is read as a percentage of the base. With
                                        // BaseValue 50 and Damage 20, BonusValue grows by 50 × 0.2
                                        // = 10.
                                        damageInfo.BonusValue += damageInfo.BaseValue*(damage/100f);
                                        break;
                                    default:
                                        break;
                                        
                                }
                                // Stops at the first matching type, so a repeated entry in Type
                                // does not stack the bonus for one target.
                                break;
                            }
                        }
                    }
                    else if (unit.Kind == UnitKind2.Boss || unit.Kind == UnitKind2.BossOrgan)
                    {
                        for (int i = 0; i < enemyTypes.Length; i++)
                        {
                            if (enemyTypes[i] == EnemyType.Boss)
                            {
                                var damageInfo = context.Modifiers.Data["Damage"] as DamageInfo;
                                switch (operation)
                                {
                                    case AbilityOperation.Bonus:
                                        damageInfo.BonusValue += damage;
                                        break;
                                    case AbilityOperation.BonusPercent:
                                        // Damage is a float, so dividing by 100 gives the same
                                        // result as the creep branch's 100f.
                                        damageInfo.BonusValue += damageInfo.BaseValue*(damage/100);
                                        break;
                                    default:
                                        break;
                                        
                                }
                                break;
                            }
                        }
                    }
                }
            }
            
            ListPool<AbilityTarget>.Return(operatorHashSet);
        }
        
      
    }

 
}

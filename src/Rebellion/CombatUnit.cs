/*
 * A unit's combat stats are copied from LivingUnitData, each kept as a base value and a current
 * value. Damage is dealt with a percentage crit multiplier and taken with a percentage armor
 * reduction. Health stays between 0 and healthCeiling. Initialize is virtual and is called by the
 * Unit3 constructor and by Refresh, so it runs before this class's constructor body and resets
 * every current stat to its base.
 */
using System.Runtime.CompilerServices;

namespace Rebellion
{
    public class CombatUnit : Unit3
    {
        protected AttackKind attackKind;

        protected int attackCooldown;
        protected int damage;
        protected int baseArmor;
        protected int armor;

        protected int health;
        protected int maxHealth;
        /// <summary>
        /// Heal caps at this value rather than at maxHealth. Both start equal to the data's Health,
        /// but only this one has a setter.
        /// </summary>
        protected int healthCeiling;

        protected int baseCritChance;
        protected int critChance;

        protected int baseCritMultiplier;
        protected int critMultiplier;

        protected float baseMoveSpeed; // 이동(Default값)
        protected float moveSpeed;

        protected int baseAttacksPerTurn;
        protected int attacksPerTurn;

        protected float baseDodgeChance;
        protected float dodgeChance;

        protected int baseAccuracy;
        protected float accuracy;

        protected float spellPower;
        /// <summary>
        /// The Cooldown property exposes this field. Initialize does not set it, so Refresh leaves
        /// its value unchanged.
        /// </summary>
        public float cooldownTimer;

        public AttackKind AttackType => attackKind;

        //공격 자체(데미지)
        public int Damage
        {
            get => damage;
            set => damage = value;
        }

        public int BaseArmor => baseArmor;

        public int Armor
        {
            get => armor;
            set => armor = value;
        }

        public int Health
        {
            get => health;
            set => health = value;
        }

        public int MaxHealth => maxHealth;
        public int HealthCeiling
        {
            get => healthCeiling;
            set => healthCeiling = value;
        }

        public int BaseCritChance => baseCritChance;

        public int CritChance
        {
            get => critChance;
            set => critChance = value;
        }

        public int BaseCritMultiplier => baseCritMultiplier;

        public int CritMultiplier
        {
            get => critMultiplier;
            set => critMultiplier = value;
        }

        public float BaseMoveSpeed => baseMoveSpeed;

        public float MoveSpeed
        {
            get => moveSpeed;
            set => moveSpeed = value;
        }

        public int BaseAttacksPerTurn => baseAttacksPerTurn;


        public int AttacksPerTurn
        {
            get => attacksPerTurn;
            set => attacksPerTurn = value;
        }

        public float BaseDodgeChance => baseDodgeChance;

        public float DodgeChance
        {
            get => dodgeChance;
            set => dodgeChance = value;
        }

        public int BaseAccuracy => baseAccuracy;

        public float Accuracy
        {
            get => accuracy;
            set => accuracy = value;
        }

        public float SpellPower => spellPower;

        public float Cooldown
        {
            get => cooldownTimer;
            set => cooldownTimer = value;
        }

        /// <summary>
        /// This is null when data is not a LivingUnitData.
        /// </summary>
        public LivingUnitData LivingData => data as LivingUnitData;

        public CombatUnit(LivingUnitData livingData)
            : base(livingData)
        {
        }

        protected override void Initialize(UnitData unitData)
        {
            base.Initialize(unitData);
            // unitData must be a LivingUnitData; otherwise livingData is null and the next line
            // throws.
            LivingUnitData livingData = unitData as LivingUnitData;

            // The raw AttackType is cast straight to AttackKind, so only 1 and 2 map to named
            // values.
            attackKind = (AttackKind)livingData.AttackType;
            health = livingData.Health;
            damage = livingData.Damage;
            maxHealth = health;
            healthCeiling = health;
            // Armor, attacks per turn, dodge and accuracy come from fixed values rather than the
            // data, so any changes to them are lost on Refresh.
            baseArmor = 0;
            armor = baseArmor;
            baseMoveSpeed = livingData.MovementSpeed;
            moveSpeed = baseMoveSpeed;
            baseCritChance = livingData.CritChance;
            critChance = baseCritChance;
            baseCritMultiplier = livingData.CritMultiplier;
            critMultiplier = baseCritMultiplier;
            baseAttacksPerTurn = 1;
            attacksPerTurn = baseAttacksPerTurn;
            baseDodgeChance = 0f;
            dodgeChance = baseDodgeChance;
            baseAccuracy = 100;
            accuracy = baseAccuracy;
        }

        public virtual int CalculateDamage(bool isCritical = false)
        {
            if (isCritical)
            {
                // critMultiplier is a percentage. For example, damage 40 with critMultiplier 150
                // gives (int)(40 × 1.5) = 60, truncated toward zero.
                return (int)(damage * (critMultiplier / 100f));
            }

            return damage;
        }

        public virtual int TakeDamage(int amount)
        {
            // armor is a percentage reduction. For example, amount 50 with armor 20 gives (50 ×
            // 80) / 100f = 40. The product is computed in int before the float division.
            amount = (int)(amount * (100 - armor) / 100f);
            health -= amount;
            if (health < 0)
            {
                health = 0;
            }

            // This returns the reduced amount even when health was clamped at 0, so it can exceed
            // the health actually lost.
            return amount;
        }

        public void Heal(int amount)
        {
            health += amount;
            if (health > healthCeiling)
            {
                health = healthCeiling;
            }
        }

        /// <summary>
        /// This is true at 0 because TakeDamage clamps health there and never lets it go below.
        /// </summary>
        public bool IsDead()
        {
            return health <= 0;
        }

        /// <summary>
        /// These are single-bit values, 1 and 2.
        /// </summary>
        public enum AttackKind // Melee or Ranged
        {
            Melee = 0x00000001,
            Ranged = 0x00000002,
        }
    }
}

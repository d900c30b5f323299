/*
 * Weapon item that copies its stats from WeaponData at construction and keeps a base value and a
 * current value for each tunable stat. When a modifier flag is applied, OnModifierFlagApplied
 * recomputes the matching current value from its base, or from the per-level table for damage,
 * through the inherited ComputeModifiedInt and ComputeModifiedFloat. Changes to damage and search
 * radius raise events, while the other stats change without notice. ToRecord and ToProto pack the
 * id, level, quality and each random ability slot's key into a TagRecord or a HeroData3.
 */
using System;
using UnityEngine;

namespace Rebellion.Item
{
/// <param name="data">武器初始数据</param>
/// <param name="level">武器的初始等级</param>
    public class WeaponItem : Item
    {
        protected WeaponKind _weaponKind;
        private int _category;
        private UnlockType2 _unlockType;
        private int _unlockAmount;
        private string _attackAnimation;
        private bool _followRotation;
        protected int _damage;
        /// <summary>
        /// Read only when the Damage flag is applied, so setting it does not change Damage until
        /// the next Damage modifier.
        /// </summary>
        private float _damageMultiplier;
        protected float _baseAttackInterval;
        private float _attackInterval;
        public float ExtraValue;
        /// <summary>
        /// Seconds of attack cooldown left; the weapon component counts it down.
        /// </summary>
        public float CD;
        private WeaponData _weaponData;
        /// <summary>
        /// The base values stay as loaded from data, and each modifier recomputes the current value
        /// from them.
        /// </summary>
        private int _baseContinuousFireCount;
        private int _continuousFireCount;
        private float _baseContinuousFireInterval;
        private float _continuousFireInterval;
        private float _baseContinuousFireChance;
        private float _continuousFireChance;
        /// <summary>
        /// 索敌范围
        /// </summary>
        private float _baseSearchRadius;
        private float _searchRadius;
        /// <summary>
        /// 偏移角度
        /// </summary>
        private float _baseDriftAngle;
        private float _driftAngle;
        public WeaponKind WeaponKind => _weaponKind;
        public int Category => _category;
        public UnlockType2 UnlockType => _unlockType;
        public int UnlockAmount => _unlockAmount;
        public string AttackAnimation => _attackAnimation;
        public bool FollowRotation => _followRotation;
        public int Damage
        {
            get
            {
                return _damage;
            }
            // Private, so only modifier recomputation changes damage and raises DamageChanged. The
            // constructor writes the field directly and raises no event.
            private set
            {
                _damage = value;
                DamageChanged?.Invoke(this);
            }
        }
        public float DamageMultiplier
        {
            set
            {
                _damageMultiplier = value;
            }
        }
        public float AttackInterval
        {
            get
            {
                return _attackInterval;
            }
            private set
            {
                _attackInterval = value;
            }
        }
        public WeaponData WeaponData => _weaponData;
        /// <summary>
        /// The public setters write the current value directly, and the next matching modifier
        /// recomputes it from the base, overwriting what was set here.
        /// </summary>
        public int ContinuousFireCount
        {
            get
            {
                return _continuousFireCount;
            }
            set
            {
                _continuousFireCount = value;
            }
        }

        public float ContinuousFireInterval
        {
            get
            {
                return _continuousFireInterval;
            }
            set
            {
                _continuousFireInterval = value;
            }
        }

        public float ContinuousFireChance
        {
            get
            {
                return _continuousFireChance;
            }
            set
            {
                _continuousFireChance = value;
            }
        }

        /// <summary>
        /// 索敌范围
        /// </summary>
        public float SearchRadius
        {
            get
            {
                return _searchRadius;
            }
            private set
            {
                _searchRadius = value;
                SearchRadiusChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Also set directly; a DriftAngle modifier later replaces the value with one derived from
        /// _baseDriftAngle.
        /// </summary>
        public float DriftAngle
        {
            get
            {
                return _driftAngle;
            }
            set
            {
                _driftAngle = value;
            }
        }

        public event Action<WeaponItem> DamageChanged;
        public event Action<WeaponItem> SearchRadiusChanged;

        public WeaponItem(WeaponData data, int level, ItemQuality quality, int count) : base(data, level, quality, count)
        {
            _weaponData = data;
            // The integer data values are cast to the enums without a range check.
            _weaponKind = (WeaponKind)data.WeaponType;
            _category = data.Category;
            _unlockType = (UnlockType2)data.UnlockType;
            _unlockAmount = data.UnlockAmount;
            _damageMultiplier = 1f;
            // The level counts from 1 and must lie between 1 and Damage.Length, or the indexing
            // throws.
            _damage = data.Damage[level - 1];
            _attackAnimation = data.AttackAnimation;
            _baseAttackInterval = data.AttackInterval;
            _attackInterval = data.AttackInterval;
            _followRotation = data.FollowRotation;
            _baseContinuousFireCount = data.ContinuousFireCount;
            _continuousFireCount = data.ContinuousFireCount;
            _baseContinuousFireInterval = data.ContinuousFireInterval;
            _continuousFireInterval = data.ContinuousFireInterval;
            _baseContinuousFireChance = data.ContinuousFireChance;
            _continuousFireChance = data.ContinuousFireChance;
            _baseSearchRadius = data.SearchRadius;
            _searchRadius = data.SearchRadius;
            _baseDriftAngle = data.DriftAngle;
            _driftAngle = data.DriftAngle;
        }
        /// <summary>
        /// 获取武器数值
        /// </summary>
        public static float GetLevelValue(int[] values, int level, float multiplier = 1f)
        {
            // A null or empty table gives 0. Otherwise the level is clamped to the table: for {10,
            // 20, 30}, level 0 reads 10 and level 5 reads 30, which is then scaled by the
            // multiplier.
            if (values == null || values.Length == 0)
            {
                return 0f;
            }
            int index = Mathf.Clamp(level - 1, 0, values.Length - 1);
            return values[index] * multiplier;
        }
        /// <summary>
        /// 转换数据库数据
        /// </summary>
        public TagRecord ToRecord()
        {
            // One entry per ability slot. If RandomAbilityDatas is null, every slot stays null;
            // otherwise each holds its ability key or null, which requires RandomAbilityDatas to
            // have at least _slotCount entries.
            int slotCount = _slotCount;
            string[] array = new string[slotCount];
            if (RandomAbilityDatas != null)
            {
                for (int i = 0; i < slotCount; i++)
                {
                    if (RandomAbilityDatas[i] == null)
                    {
                        array[i] = null;
                    }
                    else
                    {
                        array[i] = RandomAbilityDatas[i].Key;
                    }
                }
            }
			return new TagRecord
			{
				Id = _id,
				Level = _level,
				Quality = (int)_quality,
				Abilities = array
			};
        }
        /// <summary>
        /// 转换proto
        /// </summary>
        public HeroData3 ToProto()
        {
			// Same slot packing as ToRecord, written into a HeroData3.
			int slotCount = _slotCount;
            string[] array = new string[slotCount];
            if (RandomAbilityDatas != null)
            {
                for (int i = 0; i < slotCount; i++)
                {
                    if (RandomAbilityDatas[i] == null)
                    {
                        array[i] = null;
                    }
                    else
                    {
                        array[i] = RandomAbilityDatas[i].Key;
                    }
                }
            }
			return new HeroData3
			{
				Id = _id,
				Level = _level,
				Quality = (int)_quality,
				Abilities = array
			};
        }

        protected override void OnModifierFlagApplied(ItemFlag flag)
        {
            // Base handling runs first, before the weapon-specific stats are recomputed.
            base.OnModifierFlagApplied(flag);
            switch (flag)
            {
                case ItemFlag.BulletCout:
                    {
                        // Creates the property if it is missing, then derives MaxLevel from
                        // CurrentLevel.
                        LevelProperty levelProperty = this.GetOrCreateProperty<LevelProperty>();
                        ComputeModifiedInt(levelProperty.CurrentLevel, flag, out levelProperty.MaxLevel);
                        break;
                    }
                case ItemFlag.BulletAngle:
                    {
                        LevelProperty levelProperty2 = this.GetOrCreateProperty<LevelProperty>();
                        // Derives MaxValue from MinValue on the same property.
                        ComputeModifiedFloat(levelProperty2.MinValue, flag, out levelProperty2.MaxValue);
                        break;
                    }
                case ItemFlag.AttackInterval:
                    ComputeModifiedFloat(_baseAttackInterval, flag, out _attackInterval);
                    break;
                case ItemFlag.ContinuousFireCount:
                    ComputeModifiedInt(_baseContinuousFireCount, flag, out _continuousFireCount);
                    break;
                case ItemFlag.ContinuousFireInterval:
                    ComputeModifiedFloat(_baseContinuousFireInterval, flag, out _continuousFireInterval);
                    break;
                case ItemFlag.ContinuousFireChance:
                    ComputeModifiedFloat(_baseContinuousFireChance, flag, out _continuousFireChance);
                    break;
                case ItemFlag.Damage:
                    // Starts from the table value for the current level rather than the current
                    // damage. The multiplier is applied afterwards and the result is truncated: a
                    // modified 50 with a multiplier of 1.5 gives 75.
                    ComputeModifiedInt(_weaponData.Damage[_level - 1], flag, out int modifiedDamage);
                    Damage = (int)(modifiedDamage * _damageMultiplier);
                    break;
                case ItemFlag.DriftAngle:
                    ComputeModifiedFloat(_baseDriftAngle, flag, out _driftAngle);
                    break;
                case ItemFlag.SearchRange:
                    ComputeModifiedFloat(_baseSearchRadius, flag, out float searchRadius);
                    // Assigned through the property, so SearchRadiusChanged fires.
                    SearchRadius = searchRadius;
                    break;
            }
        }
    }
}

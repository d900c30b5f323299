/*
 * Serializable unit configuration records. UnitData holds identity, visuals and ability files, and
 * LivingUnitData adds scalar combat stats. CreepData extends LivingUnitData with attack, aggro,
 * weapon and collection fields, and PetData with weapon, respawn, unlock and level-ability fields.
 * HeroData extends UnitData directly and stores Health, Armor, CritChance and MovementSpeed as
 * arrays, so code reading hero stats must index into them.
 */
using System;
using UnityEngine;

namespace Rebellion
{
	[Serializable]
	public class UnitData
	{
		public int Id;
		public string Name;
		public string Texture;
		public string Prefab;
		public string AbilityFile;
		public string[] Abilities;
		public bool HawkEye;
	}

	[Serializable]
	public class LivingUnitData : UnitData
	{
		public int AttackType;
		public int Health;
		public int Damage;
		public int Armor;
		public int CritChance;
		public int CritMultiplier;
		public float MovementSpeed;
		public string Material;
		/// <summary>
		/// Mass starts at 1 rather than 0 when nothing assigns it.
		/// </summary>
		public float Mass = 1f;
		/// <summary>
		/// 敌人精英等级
		/// </summary>
		public int EliteType;
		public int Species;
	}

	[Serializable]
	public class CreepData : LivingUnitData
	{
		//攻击前摇
		public float AttackInterval;
		//破除僵直时间
		public float AntiKnockBack;
		//攻击距离
		public float AttackRange;
		//仇恨范围
		public float ScareRange;
		//接触伤害
		public int ContactDamage;
		/// <summary>
		/// Weapon is an id array, so one creep can list several.
		/// </summary>
		public int[] Weapon;
		public string AI;
		/// <summary>
		/// 是否是法师型怪
		/// </summary>
		public int IsMagician;
		/// <summary>
		/// 个人图鉴排序
		/// </summary>
		public int CollectionOrder;
		public string Describe;
	}

	[Serializable]
	public class PetData : LivingUnitData
	{
		//使用武器
		public int[] Weapon;
		//宠物类型
		public int PetType;
		//是否可击杀
		public bool Hittable;
		//重生间隔
		public float RespawnTime;
		//攻击前摇
		public float AttackInterval;
		//攻击距离
		public float AttackRange;
		//仇恨范围
		public float ScareRange;
		//解锁条件
		public int UnlockType;
		//解锁数量
		public int UnlockAmount;
		//AI类型
		public string AI;
		//觉醒能力文件列表
		public string[] LevelAbilities;
	}

	[Serializable]
	public class HeroData : UnitData
	{
		//武器栏
		public int[] Weapon;
		//角色模型
		public string Model;
		//成长解锁能力文件列表
		public string[] LevelAbilities;
		//漂移角度
		public float DriftAngle;
		//无敌持续时间
		public float InvincibilityDuration;
		//解锁类型
		public int UnlockType;
		//解锁参数
		public int UnlockAmount;
		//初始饰品ID
		public int Ornament;
		public int AttackType;
		/// <summary>
		/// These hero stats are arrays, unlike the single values in LivingUnitData.
		/// </summary>
		public int[] Health;
		public int Damage;
		public int[] Armor;
		public int[] CritChance;
		public int CritMultiplier;
		public float[] MovementSpeed;
		public string Material;
		public string NickName;
		//角色简介
		public string Info;
		public float Mass = 1f;

	}
}

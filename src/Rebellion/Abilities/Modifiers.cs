/*
 * Defines ability actions that are built from key-value configuration and later run through
 * Execute. Constructors read their parameters once from the values block through the owner's
 * TryGet helpers and keep them in fields. Execute then usually borrows a pooled AbilityTarget
 * list, fills it through TargetResolver.ResolveTargets from targetData, owner, context and the
 * optional hit unit, applies its effect to each target, and releases the list back to the pool.
 * The effects are refilling hero ammo, removing named modifiers, dealing reflected or fixed
 * damage, calling a static method by reflection, setting a value on another ability, moving,
 * rotating or orbiting targets, clearing a first-pickup flag and shaking the camera.
 */
using UnityEngine;

using Rebellion;
using Rebellion.Item;
using KVLib;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// Gives ammo to each resolved target of Hero kind; targets of any other kind are skipped.
	/// </summary>
	public sealed class HeroAmmoRefillAbility : AbilityAction2 //修改某范围内的英雄的子弹数量
	{
		int Percent;

		public HeroAmmoRefillAbility(string modName, KeyValue values, AbilityBase modCaster)
			: base(modName, values, modCaster)
		{
			// Percent is read as a whole-number percentage and turned into a fraction only inside
			// Execute.
			owner.TryGetInt(values["Percent"], ref Percent);
		}

		public override void Execute(Unit2 hitData = null)
		{
			var list = ListPool<AbilityTarget>.Get();

			TargetResolver.ResolveTargets(list, targetData, owner, context, hitData);

			foreach (var unit in list)
			{
				if (unit.TargetUnit.Kind == UnitKind2.Hero)
				{
					// The float cast comes before the division, so 50 passes 0.5; integer division
					// would turn every value below 100 into 0.
					unit.TargetUnit.GetSceneComponent<HeroCmp>().GetAmmo(((float)Percent) / 100f);
				}
			}

			ListPool<AbilityTarget>.Release(list);
		}
	}

    /// <summary>
    /// Removes one or more named modifiers from the resolved targets, either from the unit's
    /// modifier component or from the weapon at index 0, depending on BaseClass.
    /// </summary>
    public sealed class ModifierRemoverAbility : AbilityAction2 //清除某范围内单位的能力
    {
        string[] modifierNames;
        bool bItem;

        public ModifierRemoverAbility(string modName, KeyValue values, AbilityBase modCaster)
            : base(modName, values, modCaster)
        {
            string modifierName = this.data["ModifierName"].Value;
            
            // Split keeps empty entries, so "A||B" yields three names, one of them empty.
            modifierNames = modifierName.Split('|'); //传 Name1|Name1 时，清除这2个能力
            string baseClass = "Unit";
            // The comparison below is ordinal and case-sensitive, so only the exact text "Item"
            // selects weapon mode; "item" falls back to unit mode.
            owner.TryGetString(values["BaseClass"], ref baseClass);
            bItem = baseClass.Equals("Item", System.StringComparison.Ordinal); //判断目标为Unit（默认），目标为Item（传Item）
        }

        public override void Execute(Unit2 hitData = null)
        {
            var list = ListPool<AbilityTarget>.Get();

            TargetResolver.ResolveTargets(list, targetData, owner, context, hitData);

            foreach (var unit in list)
            {
                if (unit.TargetUnit != null)
                {
                    if (bItem) //如果目标是武器
                    {
                        var weaponCmp = unit.TargetUnit.GetSceneComponent<WeaponCmp>();
                        // In weapon mode, targets without a WeaponCmp are skipped.
                        if(weaponCmp == null)
                        {
                            continue;
                        }
                        var Weapon = weaponCmp.GetWeapon(0);
                        for (int i = 0; i < modifierNames.Length; i++)
                        {
                            var modName = modifierNames[i];
                            // Weapon mode passes null as the ability argument, while unit mode
                            // passes this ability and the caster unit, so the two modes call
                            // removal with different filters.
                            Weapon.RemoveModifiersByNameAndAbility(modName, null);
                        }                      
                    }
                    else //默认 目标是Unit
                    {
                        var modCmp = unit.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                        if (modCmp)
                        {
                            for (int i = 0; i < modifierNames.Length; i++)
                            {
                                var modName = modifierNames[i];
                                modCmp.RemoveModifierByNameAndAbilityAndCaster(modName, owner, context.GetCasterUnit());
                            }
                        }
                    }  
                }
            }

            ListPool<AbilityTarget>.Release(list);
        }
    }
 
	/// <summary>
	/// For each target, at most one damage mode runs, tried in a fixed order: a percent of the
	/// incoming damage, a percent of current health, the caster's weapon damage, then a constant
	/// value. Each mode that is entered ends with continue, so later modes are not tried for that
	/// target.
	/// </summary>
	public sealed class DamageReturnAbility : AbilityAction2 //伤害反弹
	{
		int ReturnPercent;
		/// <summary>
		/// AttackerRemainHealthPercent applies to targets with a HealthCmp;
		/// AttackerRemainHealthPercent2 is used only for BossOrgan targets without one, and then it
		/// damages the boss body.
		/// </summary>
		int AttackerRemainHealthPercent;
		int AttackerRemainHealthPercent2;
		bool WeaponDamage;
		bool ConstDamage;
		int ConstDamageValue;

		public DamageReturnAbility(string modName, KeyValue values, AbilityBase modCaster)
			: base(modName, values, modCaster)
		{
			owner.TryGetInt(values["ReturnPercent"], ref ReturnPercent);
			owner.TryGetInt(values["AttackerRemainHealthPercent"], ref AttackerRemainHealthPercent);
			owner.TryGetInt(values["AttackerRemainHealthPercent2"], ref AttackerRemainHealthPercent2);
			owner.TryGetBool(values["WeaponDamage"], ref WeaponDamage);
			owner.TryGetBool(values["ConstDamage"], ref ConstDamage);
			owner.TryGetInt(values["ConstDamageValue"], ref ConstDamageValue);
		}

		public override void Execute(Unit2 hitData = null)
		{
			// Total in this DamageInfo is the base for reflection, and its IsCrit flag is copied
			// into every DamageInfo this action creates.
			var damData = context.Modifiers.Get("Damage") as DamageInfo;

			var list = ListPool<AbilityTarget>.Get();
			TargetResolver.ResolveTargets(list, targetData, owner, context, hitData); //伤害源

            // Weapon damage is read once per Execute from the caster's weapon at index 0 and
            // reused for every target. It stays 0 when there is no caster or weapon.
            Unit2 FireUnit = context.GetCasterUnit();
            int weaponDamageValue = 0;
            if (FireUnit != null)
            {
                var fireWeaponCmp = FireUnit.GetSceneComponent<WeaponCmp>();
                if (fireWeaponCmp != null)
                {
                    weaponDamageValue = (int)fireWeaponCmp.GetWeaponDamage(0);
                }
            }

            foreach (var target in list)
			{
				var hurtComponent = target.TargetUnit.GetSceneComponent<HurtHealthCmp>(); //能减血库存血量

				if (hurtComponent != null && ReturnPercent != 0)
				{
					// Example: Total 300 at ReturnPercent 20 gives (int)(300 * 0.2) = 60. The cast
					// truncates, so 7 at 10 percent gives 0. The damage is credited to the caster
					// unit.
					hurtComponent.TakeDamage(context.GetCasterUnit(), new DamageInfo((int)(damData.Total * (ReturnPercent / 100f)), 0f, damData.IsCrit, DamageKind.Normal, true));

                    continue;
				}

				// Reached when reflection was skipped, either because ReturnPercent is 0 or
				// because the target has no HurtHealthCmp.
				if (AttackerRemainHealthPercent != 0)
				{
                    var healthComponent = target.TargetUnit.GetSceneComponent<HealthCmp>();
					if (healthComponent != null)
					{
                        // Current is the current value, so the damage shrinks as the target weakens,
                        // e.g. Current 800 at 25 percent gives 200.
                        int MaxHealth = healthComponent.UnitData.Current; //敌人最大血量
                        // Damage is dealt only if the target also has the HurtHealthCmp fetched
                        // before the reflection check.
                        if (hurtComponent != null)
						{
							hurtComponent.TakeDamage(context.GetCasterUnit(), new DamageInfo((int)(MaxHealth * (AttackerRemainHealthPercent / 100f)), 0f, damData.IsCrit, DamageKind.Normal, true));
						}
					}
					//target可以是BossOrgan
					else if (target.TargetUnit.Kind == UnitKind2.BossOrgan && AttackerRemainHealthPercent2 != 0)
					{
                        // For a boss organ the percentage is taken from the boss body's
                        // Stats.Current, and the damage goes to the HurtBaseCmp found among the
                        // boss body's children. For example, Current 5000 at 10 percent gives 500.
                        var bossOrganController = target.TargetUnit.GetSceneComponent<AbstractBossOrganController>(); //Boss头顶的局部Cmp
						if (bossOrganController != null)
						{
                            var bossController = bossOrganController.Boss; //Boss本体Cmp
							if (bossController != null)
							{
								var bossHurtCmp = bossController.GetComponentInChildren<HurtBaseCmp>(); //Boss本体的交互Cmp
                                int MaxHealth = bossController.Stats.Current; //Boss本体最大血量
								bossHurtCmp.TakeDamage(context.GetCasterUnit(), new DamageInfo((int)(MaxHealth * (AttackerRemainHealthPercent2 / 100f)), 0f, damData.IsCrit, DamageKind.Normal, true));
							}
						}
					}

					// This continue runs even when no damage was dealt, so a nonzero
					// AttackerRemainHealthPercent blocks the weapon and constant modes for every
					// target.
					continue;
				}

				// Weapon mode deals the caster's weapon damage unchanged, routed the same way as
				// the health-percent mode. When weaponDamageValue is 0 it deals nothing but still
				// stops at continue.
				if (WeaponDamage)
				{
					if (weaponDamageValue != 0)
					{
						var healthComponent = target.TargetUnit.GetSceneComponent<HealthCmp>();
						if (healthComponent != null)
						{
                            int MaxHealth = healthComponent.UnitData.Current; //敌人最大血量
                            if (hurtComponent != null)
							{
								hurtComponent.TakeDamage(context.GetCasterUnit(), new DamageInfo(weaponDamageValue, 0f, damData.IsCrit, DamageKind.Normal, true));
							}
						}
						else if (target.TargetUnit.Kind == UnitKind2.BossOrgan)
						{
							var bossOrganController = target.TargetUnit.GetSceneComponent<AbstractBossOrganController>();
							if (bossOrganController != null)
							{
								var bossController = bossOrganController.Boss;
								if (bossController != null)
								{
									var bossHurtCmp = bossController.GetComponentInChildren<HurtBaseCmp>();
									var MaxHealth = bossController.Stats.Current;
									bossHurtCmp.TakeDamage(context.GetCasterUnit(), new DamageInfo(weaponDamageValue, 0f, damData.IsCrit, DamageKind.Normal, true));
								}
							}
						}
					}

					continue;
				}

				//固定伤害
				if (ConstDamage && ConstDamageValue != 0)
				{
					var healthComponent = target.TargetUnit.GetSceneComponent<HealthCmp>();
					if (healthComponent != null)
					{
						int MaxHealth = healthComponent.UnitData.Current; //敌人最大血量
						if (hurtComponent != null)
						{
							hurtComponent.TakeDamage(context.GetCasterUnit(), new DamageInfo(ConstDamageValue, 0f, damData.IsCrit, DamageKind.Normal, true));
						}
					}
					else if (target.TargetUnit.Kind == UnitKind2.BossOrgan)
					{
						var bossOrganController = target.TargetUnit.GetSceneComponent<AbstractBossOrganController>();
						if (bossOrganController != null)
						{
							var bossController = bossOrganController.Boss;
							if (bossController != null)
							{
								bossController.GetComponentInChildren<HurtBaseCmp>().TakeDamage(context.GetCasterUnit(), new DamageInfo(ConstDamageValue, 0f, damData.IsCrit, DamageKind.Normal, true));
							}
						}
					}

					continue;
				}
			}

			ListPool<AbilityTarget>.Release(list);
		}
	}

	/// <summary>
	/// Looks up once, at construction, a public method named by Function on the class named by
	/// Class inside this action's own namespace. Each Execute then calls that method statically
	/// with three arguments.
	/// </summary>
	public sealed class ReflectiveInvokeAbility : AbilityAction2
	{
        System.Reflection.MethodInfo methodInfo;
        /// <summary>
        /// The argument array is created once and reused, so the target method must take three
        /// parameters that accept data, context and the hit unit, in that order.
        /// </summary>
        object[] paras = new object[3];

		public ReflectiveInvokeAbility(string modName, KeyValue values, AbilityBase modCaster)
			: base(modName, values, modCaster)
		{
			string ns = this.GetType().Namespace;
			string className = values["Class"].Value;
			string funcName = values["Function"].Value;

			// Without an assembly-qualified name, Type.GetType searches only the calling assembly
			// and the core library.
			var type = System.Type.GetType(ns + "." + className);
			methodInfo = type.GetMethod(funcName);
		}

		public override void Execute(Unit2 hitData = null)
		{
            paras[0] = this.data;
			paras[1] = this.context;
			paras[2] = hitData;

			try
			{
				// Exceptions thrown inside the invoked method arrive wrapped in a
				// TargetInvocationException, so the logged message and stack trace belong to the
				// wrapper.
				methodInfo.Invoke(null, paras);
			}
			catch(System.Exception e)
			{
				Debug.LogErrorFormat("{0},{1},{2}", e.Message, owner.AbilityName, e.StackTrace);
			}
            finally
            {
                // Clearing the slots stops the reused array from holding data, context and the hit
                // unit between executions.
                paras[0] = null;
                paras[1] = null;
                paras[2] = null;
            }
		}
	}

    /// <summary>
    /// Finds another ability by name on the caster's aux unit at construction. Each Execute writes
    /// a fixed value into that ability under Key.
    /// </summary>
    public sealed class AbilityParamSetter : AbilityAction2
    {
        enum ParamValueType
        {
            INT,
            FLOAT,
            STRING
        }

        string abilityname;
        Ability3 ability;

        string key;
        ParamValueType type;
        float FloatValue;
        int IntValue;
        string StringValue;

        public AbilityParamSetter(string modName, KeyValue values, AbilityBase modCaster)
            : base(modName, values, modCaster)
        {
            abilityname = this.data["Ability"].Value;
            var caster = modCaster.GetAuxUnit();
            var abilityCmp = caster.GetSceneComponent<AbilityCmp>();
            ability = abilityCmp.GetAbilityByName(abilityname);

            // When the lookup fails, the constructor logs and returns before key and the value are
            // read, and Execute then does nothing because ability is null.
            if (ability == null)
            {
                Debug.Log("SetAbilityParam Failed. Unit doesn't have ability " + abilityname);
                return;
            }

            key = this.data["Key"].Value;
            var strValueType = this.data["ValueType"].Value;

            // The match is case-sensitive. An unrecognized ValueType leaves type at its default
            // INT with IntValue 0, so Execute writes the integer 0 under key.
            switch (strValueType)
            {
                case "INT":
                    type = ParamValueType.INT;
                    owner.TryGetInt(values["Value"], ref IntValue);           
                    break;
                case "FLOAT":
                    type = ParamValueType.FLOAT;
                    owner.TryGetFloat(values["Value"], ref FloatValue);
                    break;
                case "STRING":
                    type = ParamValueType.STRING;
                    owner.TryGetString(values["Value"], ref StringValue);
                    break;
            }
        }

        public override void Execute(Unit2 hitData = null)
        {
            if (ability == null)
            {
                return;
            }
            switch (type)
            {
                case ParamValueType.FLOAT:
                    ability.SetSpecialValue(key, FloatValue);
                    break;
                case ParamValueType.INT:
                    ability.SetSpecialValue(key, IntValue);
                    break;
                case ParamValueType.STRING:
                    ability.SetSpecialValue(key, StringValue);
                    break;
            }
        }
    }

	/// <summary>
	/// Points each target's ARotateAroundMove at the caster's controller transform. Because the
	/// Transform itself is assigned, targets keep following the caster as it moves.
	/// </summary>
	public class RotateAroundAbility : AbilityAction2
	{
		public RotateAroundAbility(string modName, KeyValue values, AbilityBase modCaster)
			: base(modName, values, modCaster)
		{
		}

		public override void Execute(Unit2 hitData = null)
		{
			var caster = owner.GetCaster();
			
            var casterTrans = caster.GetController().transform;

            var list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, targetData, owner, context, hitData);
            foreach (var unit in list)
            {
                var controller = unit.TargetUnit.GetController();
                var rotateAroundMove = controller.GetComponent<ARotateAroundMove>();
                rotateAroundMove.RotateAroundTransform = casterTrans;
            }
            ListPool<AbilityTarget>.Release(list);
        }
    }

    /// <summary>
    /// Shifts every resolved target by one offset vector, given either in world axes or in each
    /// target's local axes.
    /// </summary>
    public sealed class OffsetMoveAbility : AbilityAction2
    {
        float OffX, OffY, OffZ;
        int Space;
        bool Rand;

        public OffsetMoveAbility(string modName, KeyValue values, AbilityBase modCaster)
            : base(modName, values, modCaster)
        {
            owner.TryGetFloat(values["OffX"], ref OffX);
            owner.TryGetFloat(values["OffY"], ref OffY);
            owner.TryGetFloat(values["OffZ"], ref OffZ);
            // A nonzero Space means the offset is given in each target's local axes; 0 means world
            // axes.
            owner.TryGetInt(values["Space"], ref Space);
            owner.TryGetBool(values["Rand"], ref Rand);
        }

        public override void Execute(Unit2 hitData = null)
        {
            Vector3 off;
            if (Rand)
            {
                // Each component is drawn between 0 and its configured value. The draw happens
                // once per Execute, so all targets move by the same vector.
                off = new Vector3(
                    UnityEngine.Random.Range(0f, OffX),
                    UnityEngine.Random.Range(0f, OffY),
                    UnityEngine.Random.Range(0f, OffZ)
                    );
            }
            else
            {
                off = new Vector3(OffX, OffY, OffZ);
            }


            var list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, targetData, owner, context, hitData);


            if (Space != 0)
            {
                // 相对坐标
                foreach (var unit in list)
                {
                    var controller = unit.TargetUnit.GetController();
                    // MultiplyVector applies the target's rotation and scale but not its position.
                    // For example, with unit scale, off (1,0,0) on a target turned 90 degrees
                    // about Z moves it along world +Y.
                    var newPos = controller.transform.position + controller.transform.localToWorldMatrix.MultiplyVector(off);
                    controller.transform.position = newPos;
                }
            }
            else
            {
                // 世界坐标
                foreach (var unit in list)
                {
                    var controller = unit.TargetUnit.GetController();
                    var newPos = controller.transform.position + off;
                    controller.transform.position = newPos;
                }
            }

            ListPool<AbilityTarget>.Release(list);
        }
    }

	/// <summary>
	/// Sets IsFirstPickup to false on the owner's item when there is one. No targets are resolved.
	/// </summary>
	public sealed class FirstPickupClearer : AbilityAction2
	{
		public FirstPickupClearer(string modName, KeyValue values, AbilityBase modCaster)
			: base(modName, values, modCaster)
		{
		}

		public override void Execute(Unit2 hitData = null)
		{
			if (owner != null && owner.AbilityItem != null)
			{
				owner.AbilityItem.IsFirstPickup = false;
			}
		}
	}

    /// <summary>
    /// Turns each target about Z by AngleOff degrees, or by a random amount between 0 and AngleOff
    /// when Rand is set. One angle is chosen per Execute and shared by all targets.
    /// </summary>
    public sealed class RandomRotateAbility : AbilityAction2
    {
        float Degree;
        bool bRand;

        public RandomRotateAbility(string modName, KeyValue values, AbilityBase modCaster)
            : base(modName, values, modCaster)
        {
            owner.TryGetFloat(values["AngleOff"], ref Degree);
            owner.TryGetBool(values["Rand"], ref bRand);
        }

        public override void Execute(Unit2 hitData = null)
        {

            float _Degree;
            if (bRand)
            {
                // Random here is UnityEngine.Random, since UnityEngine is imported and System is
                // not.
                _Degree = Random.Range(0f, Degree);
            }
            else
            {
                _Degree = Degree;
            }

            var list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, targetData, owner, context, hitData);

            foreach (var unit in list)
            {
                var controller = unit.TargetUnit.GetController();
                var trans = controller.transform;

                //获得单位当前朝向的欧拉角度
                Vector3 dir = trans.right;
                // Atan2 of the local right axis gives its angle in the XY plane. Example: right
                // (0,1,0) gives 90, and adding 30 sets Z to 120. The rotation is rebuilt around Z
                // only, so any X or Y rotation is dropped.
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                //这时候角度偏移
                angle += _Degree;

                //获得现在朝向
                trans.rotation = Quaternion.Euler(0, 0, angle);
            }

            ListPool<AbilityTarget>.Release(list);
        }
    }

    public sealed class CameraShakeAbility : AbilityAction2
    {
        //振幅，振荡次数，持续时间
        float Amplitude = 0.1f;
        /// <summary>
        /// Amplitude, Frequency and Duration start at 0.1, 3 and 0.3 before the constructor reads
        /// them, while Dampling starts at 0.
        /// </summary>
        float Dampling;
        float Frequency = 3f;
        float Duration = 0.3f;
        CameraController.ShakeType m_ShakeType;

        public CameraShakeAbility(string modName, KeyValue values, AbilityBase modCaster)
            : base(modName, values, modCaster)
        {
            owner.TryGetFloat(values["Amplitude"], ref Amplitude);
            owner.TryGetFloat(values["Dampling"], ref Dampling);
            owner.TryGetFloat(values["Frequency"], ref Frequency);
            owner.TryGetFloat(values["Duration"], ref Duration);
        }

        public override void Execute(Unit2 hitData = null)
        {

            // The shake goes through the shared CameraController.Instance and resolves no targets,
            // so it acts on the camera whatever targetData holds.
            CameraController.Instance.Shake(Amplitude, Dampling, Frequency, Duration, m_ShakeType);

        }

    }
}

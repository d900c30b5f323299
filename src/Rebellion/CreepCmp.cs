/*
 * Sets up a creep from its config entry and handles its death drops and ghost form. SetUnit is the
 * entry point: it looks up the creep data and builds a Unit2 with stat components. It then
 * initializes the controller, adds abilities and equips the config weapons onto child
 * WeaponControllers. OnDead drops coins, ammo, soul pieces and a life flask as the unit's stats
 * allow. SetGhost turns a live creep into a weakened, briefly damage-immune form that kills itself
 * after a delay. AddCreepAbility and IsMagician read creepData, so SetUnit must succeed before
 * them.
 */
using System;

namespace Rebellion
{
    using Abilities;
    using Item;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;


    [RequireComponent(typeof(ModelSpineCmp))]
    [RequireComponent(typeof(InputCmp))]
    [RequireComponent(typeof(HealthCmp))]
    [RequireComponent(typeof(DeathComponent))]
    [RequireComponent(typeof(MovementCmp))]
    [RequireComponent(typeof(HurtHealthCmp))]
    [RequireComponent(typeof(UnitController))]
    [RequireComponent(typeof(UnitModifierCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    [RequireComponent(typeof(StateMachineCmp))]
    [RequireComponent(typeof(WeaponCmp))]
    [RequireComponent(typeof(AttackCmp))]
    [RequireComponent(typeof(AimTargetCmp))]
    public sealed class CreepCmp : UnitComponent, IBulletTarget, IBulletEvents
    {
        /// <summary>
        /// Animation name written into each weapon's data when SetUnit equips it.
        /// </summary>
        public string AttackAnimation = "attack";

        WeaponCmp pWeaponCmp;
        ModelCmp pModelCmp;
        CreepData creepData;
        MovementCmp pMovementCmp;

        public bool isGhost;

        protected override void Awake()
        {
            base.Awake();
            pWeaponCmp = GetComponent<WeaponCmp>();
            pModelCmp = GetComponent<ModelCmp>();
            pMovementCmp = GetComponent<MovementCmp>();
        }

        public void SetUnit(int resID, UnitKind sClass)
        {
            // A missing entry logs and returns early, leaving the controller uninitialized and
            // creepData unchanged.
            var data = ConfigManager.Instance.GetCreepData(resID);
            if (data == null)
            {
                Debug.LogError("No creep data " + resID);
                return;
            }
            creepData = data;

            var unit = new Unit2(resID, UnitKind2.Creep, sClass);

            unit.AddComponent(new CreepDataHolder(data));

            var creepHp = data.Health;
            var creepSpeed = data.MovementSpeed;

            // Hard mode scales the config values before the stats are built: 100 health and speed
            // 2 become 200 and 3.
            if (GameController.Instance.GameMode == GameMode.Hard)
            {
                creepHp *= 2;
                creepSpeed *= 1.5f;
            }

            unit.AddComponent(new Health2(creepHp));
            unit.AddComponent(new Speed2(creepSpeed));

            unit.AddComponent(new FloatStat2(data.AttackRange));
            unit.AddComponent(new FloatModifier(data.ScareRange));

            // Baseline stats built from fixed values rather than config; PrimaryStats through
            // StunStats are the chance stats CritCmp looks up in Init.
            unit.AddComponent(new Damage2(0f));
            unit.AddComponent(new ZeroFloatStat(1f));
            unit.AddComponent(new PrimaryStats(0));
            unit.AddComponent(new SecondaryStats(0));
            unit.AddComponent(new ExtendedStats(0));
            unit.AddComponent(new ReserveStats(0));
            unit.AddComponent(new StunStats(0));
            unit.AddComponent(new AttackSpeedStat(1f));
            unit.AddComponent(new ScaleStats(0f));

            // ContactDamage2 goes on the unit before ContactDamageCmp is added and before
            // controller.Init, because ContactDamageCmp.Init reads its Value through
            // FindComponent.
            unit.AddComponent(new ContactDamage2(data.ContactDamage));
            ComponentExtensions.GetOrAddComponent<ContactDamageCmp>(gameObject);
            controller.Init(unit);

            // Runs after controller.Init because each new ability is built with controller.Data.
            AddCreepAbility();

            var weaponCtrls = GetComponentsInChildren<WeaponController>();

            // Weapon i goes to the i-th child WeaponController and slot i; weapons beyond the
            // number of controllers are logged and skipped, and a failed CreateWeapon skips that
            // slot.
            for (var i = 0; i < data.Weapon.Length; ++i)
            {
                if (i >= weaponCtrls.Length)
                {
                    Debug.LogError("No WeaponController for weapon " + data.Weapon[i]);
                    continue;
                }
                var weaponData = ConfigManager.Instance.GetCreepWeaponData(data.Weapon[i]);
                var w = pWeaponCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);
                if (w == null)
                    continue;
                w.WeaponData.AttackAnimation = AttackAnimation;
                weaponCtrls[i].Init(w, unit);
                pWeaponCmp.EquipWeapon(w, i);
                if (w.WeaponKind == WeaponKind.Gun)
                {
                    var rw = w as GunItem;
                    // Guns get ammo -1; when several guns have a FireCmp, the last one's fire
                    // point becomes the aim transform.
                    rw.Ammo = -1;
                    var firemComp = weaponCtrls[i].GetComponent<FireCmp>();
                    if (firemComp)
                    {
                        pModelCmp.AimTransform = firemComp.Firepoint;
                    }
                }
                pWeaponCmp.AddWeaponAbility(w);
            }

            // Damage, body size and attack speed are refreshed once, after the loop has equipped
            // every weapon.
            controller.UpdateProperty(StatType.Damage);
            controller.UpdateProperty(StatType.BodySize);
            controller.UpdateProperty(StatType.AttackSpeed);

            var rb2d = GetComponent<Rigidbody2D>();
            if (rb2d)
            {
                rb2d.mass = creepData.Mass;
            }

            var aimTargetComp = GetComponent<AimTargetCmp>();

            if (aimTargetComp != null)
            {
                aimTargetComp.SetHawkEye(data.HawkEye);
            }

            isGhost = false;
        }

        void AddCreepAbility()
        {
            if (string.IsNullOrEmpty(creepData.AbilityFile))
                return;

            var abilityCmp = GetComponent<AbilityCmp>();
            var dict = ConfigManager.Instance.GetAbilities(creepData.AbilityFile);
            // Levels count up from 1 when the brain has an attack action, else from 0: three
            // abilities get 1, 2, 3 or 0, 1, 2.
            var nextLevel = GetComponent<AiBrain>().HasAttackAction ? 1 : 0;
            foreach (var abi in creepData.Abilities)
            {
                var ability = new Ability3(abi, dict[abi], controller.Data, -1);
                ability.Level = nextLevel++;
                abilityCmp.AddAbility(ability);
            }
        }

        public void OnDead(Unit2 unit, Unit2 inflicter)
        {
            // Drops happen only for units on the Creep team; a null inflicter falls back to the
            // hero entity, so DropItem always gets a unit.
            if (unit.Team == UnitKind.Creep)
            {
                if (inflicter == null)
                {
                    Debug.Log("creep die no attacker");
                    inflicter = GameController.Instance.HeroEntity;
                }
                DropItem(inflicter);
                DropCrystal();
            }
        }

        void DropItem(Unit2 inflicter)
        {
            // Each drop amount comes from an optional stat component on the unit, and each is
            // null-checked before use.
            var dropMoney = controller.Data.FindComponent<GoldStat>();
            var dropGem = controller.Data.FindComponent<AmmoStat>();
            var dropWpItemId = controller.Data.FindComponent<NotifyingStat2>();
            var dropAttachmentId = controller.Data.FindComponent<IntValueHolder>();

            if (dropMoney != null && dropMoney.Value > 0)
            {
                MapSystem.Instance2.DropItemManager.SpawnCoins(transform.position, dropMoney.Value, inflicter, null, 3f);
            }

            if (dropGem != null && dropGem.Value > 0)
            {
                var pos = transform.position;
                pos.z = -1;
                // One DropAmmo call for each point of the value, all at the same position with z =
                // -1.
                for (var i = 0; i < dropGem.Value; ++i)
                {
                    MapSystem.Instance2.DropItemManager.DropAmmo(pos, 0);
                }
            }

            // Soul pieces need a value above -1, but a value of 0 still drops nothing, since the
            // loop runs Value times.
            if (dropWpItemId != null && dropWpItemId.Value > -1)
            {
                var pos = transform.position;
                pos.z = -1;
                for (var i = 0; i < dropWpItemId.Value; ++i)
                {
                    MapSystem.Instance2.DropItemManager.DropSoulPiece(pos);
                }
            }

            // A single life flask, given the integer value, for any value above -1.
            if (dropAttachmentId != null && dropAttachmentId.IntValue > -1)
            {
                var pos = transform.position;
                pos.z = -1;
                MapSystem.Instance2.DropItemManager.DropLifeFlask(pos, dropAttachmentId.IntValue);
            }
        }

        void DropCrystal()
        {
        }

        public void SetGhost(int speedRed)
        {
            // Immunity, the disabled AI, the born animation, the tint and the self-kill timer
            // apply only to Spine models; health and damage change for any model.
            isGhost = true;
            if (pModelCmp is ModelSpineCmp)
            {
                var spineMdl = pModelCmp as ModelSpineCmp;
                controller.SetState(UnitState2.DamageImmue);
                controller.GetComponent<AiBrain>().enabled = false;
                spineMdl.PlayAnimation("born", false, true);
                spineMdl.Tint(new Color(0f, 0.388f, 0.839f, 0.392f));
                StartCoroutine(KillSelf());
            }
            var hp = controller.Data.FindComponent<Health2>();
            // Health drops to 2 percent rounded up, with a floor of 2: 150 becomes 3, while 50
            // gives 1 and is raised to 2.
            hp.Current = Mathf.CeilToInt(hp.Current * 0.02f);
            if (hp.Current <= 2)
            {
                hp.Current = 2;
            }
            var damage = controller.Data.FindComponent<Damage2>();
            // The damage stat is replaced outright by the argument, not scaled.
            damage.Value = speedRed;
        }

        IEnumerator KillSelf()
        {
            // Immune and without AI for one second, then active for ten more before dying with no
            // killer: eleven seconds in all.
            yield return new WaitForSeconds(1);
            controller.GetComponent<AiBrain>().enabled = true;
            controller.ResetState(UnitState2.DamageImmue);
            yield return new WaitForSeconds(10);
            controller.GetComponent<DeathComponent>().Die(null, null, true);
        }

        public bool IsMagician()
        {
            // A config value of 1 means true and anything else false.
            return creepData.IsMagician == 1;
        }

        [ContextMenu("Show EliteType")]
        void TestEliteType()
        {
            Debug.LogError("EliteType:" + creepData.EliteType +","+creepData.IsMagician);
        }
    }
}

using System.Collections.Generic;

using KVLib;

using Rebellion.Item;

using UnityEngine;

using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Spawns a configured bullet from one of the caster's weapons. The weapon is looked up by
    /// index, mapped to its item through InstanceIdRegistry, and its FireCmp supplies the
    /// firepoint, scale, aim direction and gunpoint height. The bullet joins the caster's team, is
    /// owned by the caster, copies the caster's Damage2 value, and can be turned toward the aim or
    /// given a random size. Afterwards, the OnCreated child actions run with the bullet's unit data
    /// as their target.
    /// </summary>
    public sealed class SpawnBulletAbility : AbilityAction2
    {
        private List<AbilityAction2> onCreatedActions;
        
        private int bulletId;

        /// <summary>
        /// Defaults to slot 0 when WeaponIndex is absent.
        /// </summary>
        private int weaponIndex;
        private bool randomSize;

        /// <summary>
        /// Defaults to true; the Rotation key can turn it off through TargetResolver.ParseBool.
        /// </summary>
        private bool applyRotation = true;

        public SpawnBulletAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            ValueReader.ReadInt(data["BulletId"],ref bulletId);
            
            var onCreatedKv = data["OnCreated"];
            if (onCreatedKv != null)
            {
                onCreatedActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onCreatedKv,onCreatedActions,context);
            }
            
            var optionKv = data["WeaponIndex"];
            if (optionKv != null)
            {
                weaponIndex = optionKv.GetInt();
            }

            optionKv = data["Rotation"];
            if (optionKv != null)
            {
                applyRotation = TargetResolver.ParseBool(optionKv.Value);
            }

            randomSize = false;
            if (data["RandomSize"] != null)
            {
                // Matching ignores case, so "TRUE" or "True" also enable it; any other value
                // leaves it false.
                if (string.Equals(data["RandomSize"].Value, "true", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    randomSize = true;
                }
            }
        }
        
        public override void Execute(Unit2 target = null)
        {
            var caster = context.GetCasterUnit();
            var weapon = caster.GetSceneComponent<WeaponCmp>().GetWeapon(weaponIndex);
            
            // No bullet is spawned when the slot is empty or the weapon item has no FireCmp.
            if (weapon != null)
            {
                var fireCmp = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId).GetComponent<Item.FireCmp>();
                if (fireCmp)
                {
                    var firepoint = fireCmp.Firepoint.position;

                    var bulletData = ConfigManager.Instance.GetBulletData(bulletId);
                    var bulletUnit = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletData.Prefab, bulletData.Id, caster.Team, firepoint);
                    // Sets a uniform scale from the weapon. The random-size step below may
                    // overwrite it.
                    bulletUnit.transform.localScale = new Vector3(fireCmp.FireScale,fireCmp.FireScale,fireCmp.FireScale);
                    bulletUnit.GetComponent<DeathComponent>().DestoryOnDeath = true;

                    if (applyRotation)
                    {
                        var aimDirection = fireCmp.AimDirection;
                        // Converts the aim vector to an angle around the Z axis. An aim of (0, 1)
                        // gives 90°, and (-1, 0) gives 180°.
                        float aimAngle = Mathf.Atan2(aimDirection.y, aimDirection.x)*Mathf.Rad2Deg;
                        bulletUnit.transform.rotation = Quaternion.AngleAxis(aimAngle,Vector3.forward);
                    }
                    
                    var bulletCmp = bulletUnit.GetComponent<BulletCmp>();
                    bulletUnit.Owner = caster;
                    // Damage is copied once at spawn, so later changes to the caster's damage do
                    // not reach this bullet.
                    bulletCmp.Damage = caster.FindComponent<Damage2>().Value;
                    bulletCmp.AdjustShadowPosition(fireCmp.GunpointHeight);

                    if (randomSize == true)
                    {
                        // The factor is drawn from 0.3 to 1, then multiplied by the weapon scale.
                        // A draw of 0.5 with FireScale 2 gives a scale of 1.
                        var sizeFactor = Random.Range(0.3f, 1f);
                        sizeFactor *= fireCmp.FireScale;
                        var scale = new Vector3(sizeFactor, sizeFactor, sizeFactor);
                        bulletCmp.gameObject.transform.localScale = scale;
                    }
                    
                    // Children receive the bullet's Unit2 data, not the caster, as their target.
                    OnBulletCreated(caster,bulletUnit.Data);
                }
            }
        }
        
        private void OnBulletCreated(Unit2 caster, Unit2 bullet)
        {
            if (onCreatedActions != null)
            {
                foreach (var action in onCreatedActions)
                {
                    action.Execute(bullet);
                }
            }
        }

        public override void Initialize()
        {
            if (onCreatedActions != null)
            {
                foreach (var action in onCreatedActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}

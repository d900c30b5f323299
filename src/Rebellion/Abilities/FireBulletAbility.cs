/*
 * Fires a fan of bullets from the caster's weapons, or from its aim point when no weapon fire
 * component is available, and can attach a child-ability modifier to each bullet. Execute
 * refreshes the damage value, picks weapon slots and routes each one through FireWithWeapon or
 * FireWithoutWeapon. Both of those end in FireBullets, which spawns, aims and launches every
 * bullet. The static childAbilities map is shared by all instances: AttachAbility creates one
 * Ability3 per caster on first use, and OnCasterDied releases it when that caster dies.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebellion;
using Rebellion.Item;
using System;
using Rebellion.AssetBundles;
using KVLib;

namespace Rebellion.Abilities
{
	public sealed class FireBulletAbility : AbilityAction2
	{
		static Dictionary<Unit2, Ability3> childAbilities = new Dictionary<Unit2, Ability3>();
		float spreadAngle;
		float startAngleOffset; //散弾の開始角度のオフセット値
		int fixedBulletId = -1;
		int bulletCount = 1;
		/// <summary>
		/// A negative value means the damage is taken from the weapon; see FireWithWeapon.
		/// </summary>
		float bulletDamage = -1;
		/// <summary>
		/// -1 fires from every weapon slot from 0 to 4; any other value fires only that slot.
		/// </summary>
		int weaponIndex; //発射武器の指定
		bool raiseEvent = true;

		string childAbilityFile; //子機に新たに能力をつけたい場合に使用
		string[] childAbilityNames; //子機に新たに能力をつけたい場合に、能力名を列挙
		string[] childModifierNames; //子機に新たに付与する能力の修飾子名を列挙

		bool useGunDrift;
		float randomDrift;//弾をブレさせる場合の角度のレンジ

		public FireBulletAbility( string name, KeyValue actionData, AbilityBase abilityContext ) : base( name, actionData, abilityContext )
		{
			ValueReader.TryGetInt( actionData[ "BulletId" ], ref fixedBulletId );
			ValueReader.TryGetInt( actionData[ "Multiple" ], ref bulletCount );
			ValueReader.TryGetFloat( actionData[ "Angle" ], ref spreadAngle );
            ValueReader.TryGetFloat( actionData[ "StartAngleOff" ], ref startAngleOffset );
            ValueReader.TryGetInt(actionData[ "WeaponIndex" ], ref weaponIndex);
            ValueReader.TryGetBool(actionData[ "RaiseEvent" ], ref raiseEvent);

            ValueReader.TryGetBool(actionData["UseGunDrift"], ref useGunDrift);
            ValueReader.TryGetFloat(actionData["RandDrift"], ref randomDrift);

            if (actionData["Ability"] != null){

            	KeyValue wAbilityData = actionData[ "Ability" ];
                
                // Abilities and ModifierNames are read only when AbilityFile is present. Each is
                // split on commas, though AttachAbility uses only the first entry of each.
                childAbilityFile = wAbilityData["AbilityFile"] != null ? wAbilityData["AbilityFile"].Value : null;
                if (childAbilityFile != null)
                {
                    string wAbilities = wAbilityData["Abilities"].Value;//能力：複数ある場合は「,」で区切る
                    childAbilityNames = wAbilities.Split(new char[] { ',' });

                    string wModifiers = wAbilityData["ModifierNames"].Value;//修飾子：複数ある場合は「,」で区切る
                    childModifierNames = wModifiers.Split(new char[] { ',' });
                }
            }
		}

        /// <summary>
        /// Re-reads Damage from data, so every Execute picks up the current value rather than one
        /// fixed at construction; Execute calls this first for that reason.
        /// </summary>
        protected override void OnCleanup()
		{
			ValueReader.TryGetFloat( data[ "Damage" ], ref bulletDamage );
		}


		public override void Execute( Unit2 eventUnit = null )
		{
			OnCleanup();
            WeaponCmp wpCmp = context.GetCasterUnit().GetSceneComponent<WeaponCmp>();
            if (wpCmp)
            {
                Rebellion.Item.WeaponItem wWeaponData;
                Rebellion.Item.FireCmp wFireCmp;
                // Slots with no weapon are skipped, and a weapon whose item has no FireCmp fires a
                // default shot instead. A multi-slot fire can therefore call FireWithoutWeapon
                // several times.
                if (weaponIndex == -1)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        wWeaponData = wpCmp.GetWeapon(i);
                        if (wWeaponData != null)
                        {
                            wFireCmp = InstanceIdRegistry.Instance.GetItem(wWeaponData.InstanceId).GetComponent<FireCmp>();
                            if (wFireCmp)
                            {
                                FireWithWeapon(wWeaponData, wFireCmp);
                            }
                            else
                            {
                                FireWithoutWeapon();
                            }
                        }
                    }
                }
                else
                {
                    wWeaponData = wpCmp.GetWeapon(weaponIndex);
                    if (wWeaponData != null)
                    {
                        wFireCmp = InstanceIdRegistry.Instance.GetItem(wWeaponData.InstanceId).GetComponent<FireCmp>();
                        if (wFireCmp)
                        {
                            FireWithWeapon(wWeaponData, wFireCmp);
                        }
                        else
                        {
                            FireWithoutWeapon();
                        }
                    }
                }
            }else{
                // A caster without a WeaponCmp still fires once, from its model or its transform.
                FireWithoutWeapon();
			}
		}

        void FireWithWeapon(Rebellion.Item.WeaponItem wWeaponData, Rebellion.Item.FireCmp wFireCmp){
            // Worked example: bulletDamage -1 with weapon damage 12 gives 12. Likewise,
            // fixedBulletId -1 takes the FireCmp's bullet id.
            float damage = bulletDamage;
            if (damage < 0) {
                damage = wWeaponData.Damage;
            }
            int bulletId;
            if (fixedBulletId == -1){
                bulletId = wFireCmp.BulletId;
            }else{
                bulletId = fixedBulletId;
            }

            // With gun drift enabled, the FireCmp computes the direction; otherwise its aim
            // direction is used as is. The gunpoint height passed along is used to line up the
            // bullet's shadow.
            Vector2 wBulletDirection = useGunDrift ? wFireCmp.CalcShootDirection() : wFireCmp.AimDirection;
            FireBullets(bulletId, wWeaponData, wFireCmp.Firepoint.position, wBulletDirection, damage, wFireCmp.GunpointHeight);
        }

        void FireWithoutWeapon(){//武器として動作しない場合はデフォルト値で発射
            Unit2 wEvtUnit = context.GetCasterUnit();
            ModelCmp wLook = wEvtUnit.GetSceneComponent<ModelCmp>();
            // No weapon item or gunpoint height is passed here, so gunpointHeight stays -1 and no
            // shadow adjustment happens. The aim axis is the transform's right vector.
            if (wLook){
                FireBullets(fixedBulletId, null, wLook.AimTransform.position, wLook.AimTransform.right, bulletDamage);
            }else{
                FireBullets(fixedBulletId, null, wEvtUnit.GetController().transform.position, wEvtUnit.GetController().transform.right, bulletDamage);
            } 
        }

        void FireBullets( int shotBulletId, Rebellion.Item.WeaponItem weaponItem, Vector3 position, Vector3 direction, float damageValue, float gunpointHeight = -1 )
		{
            Unit2 wEvtUnit = context.GetCasterUnit();
            BulletData wBullet = ConfigManager.Instance.GetBulletData( shotBulletId );

            // This is the full step between neighbouring bullets, in radians.
            float wHarfAngle = spreadAngle * Mathf.Deg2Rad;

			// Starts half the fan to one side so the fan is centred on direction. Example:
			// spreadAngle 10 and bulletCount 3 give -10°, 0° and +10° relative to the aim. A
			// bulletCount of 1 gives no offset.
			float wAngle = Mathf.Atan2( direction.y, direction.x ) - ( bulletCount * 0.5f - 0.5f ) * wHarfAngle;  //角度

            // Only a positive offset, in degrees, shifts the whole fan; zero or negative values
            // are ignored.
            if(startAngleOffset > 0){
                wAngle += startAngleOffset * Mathf.Deg2Rad;
            }

            // The z velocity of the context's last unit is added as the z component of every
            // bullet's move vector; with no last unit it stays 0.
            float MovingMagnification = 0f;
            Unit2 Unit = context.GetLastUnit();
            if (Unit != null)
            {
                MovingMagnification = Unit.GetSceneComponent<BaseMove>().GetVelocity().z;
            }

            for ( int i = 0; i < bulletCount; i++ )
			{
                UnitController bullet = UnitSpawnRoot.Instance.SpawnUnit( wBullet.Prefab, wBullet.Id, wEvtUnit.Team, position );
                bullet.GetComponent<DeathComponent>().DestoryOnDeath = true;
                BulletCmp bulletCmp = bullet.GetComponent<BulletCmp>();
				bulletCmp.InitBullet( weaponItem );
				bullet.Owner = wEvtUnit;
				bulletCmp.Damage = damageValue;
                // Each bullet gets its own random jitter within ±randomDrift degrees. The jitter
                // is not added to wAngle, so the spacing of the fan stays fixed.
                float Fluctuation = UnityEngine.Random.Range(-randomDrift, randomDrift) * Mathf.Deg2Rad;
                bulletCmp.StartMoveBullet(new Vector3(Mathf.Cos(wAngle+ Fluctuation), Mathf.Sin(wAngle + Fluctuation))+ new Vector3(0,0,MovingMagnification));
                if(gunpointHeight > 0){
                    bulletCmp.AdjustShadowPosition(gunpointHeight);//弾に落下位置を合わせる
                }

                if ( raiseEvent )
				{
					RaiseBulletEvents( wEvtUnit, bullet.Data);
				}

				wAngle += wHarfAngle;
                if (childAbilityFile != null) AttachAbility(bullet);
			}
		}

        //子機に能力を与える
        void AttachAbility( UnitController child )
        {
            // Lazily builds one Ability3 per caster from the configured ability and subscribes
            // OnCasterDied at that moment only. It then creates a modifier for this bullet from
            // that Ability3. Bullets without a UnitModifierCmp are left unchanged, and so are
            // bullets whose modifier name the ability cannot create, which only logs a message.
            string wAbilityName = childAbilityNames[ 0 ];
            string wModifierName = childModifierNames[ 0 ];
            KVLib.KeyValue wAbility = ConfigManager.Instance.GetAbility( childAbilityFile, wAbilityName );
            Unit2 wEvtUnit = owner.GetCaster();         //子の生成者

            // この生成者用の能力をまだ作っていないのなら
            if (!childAbilities.ContainsKey(wEvtUnit))
            {
                childAbilities[wEvtUnit] = new Ability3(wAbilityName, wAbility, wEvtUnit, -1);
                wEvtUnit.GetSceneComponent<DeathComponent>().Died += OnCasterDied;
            }

            Ability3 wChildAbility = childAbilities[ wEvtUnit ];

            UnitModifierCmp wModifierCmp = child.Data.GetSceneComponent< UnitModifierCmp >();//子の修飾子
            if ( !wModifierCmp ) return;            //修飾子がなければ何もしない。

            Ability2 wModifier = wChildAbility.CreateModifier( context.GetCasterUnit(), child.Data, wModifierName );
            if (wModifier == null) { Debug.Log("Didn't find modifier "+ wModifierName); return; }

            wModifierCmp.AddModifier( wModifier );

        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per caster, releases that caster's Ability3,
        /// and sets its entry to null while keeping the key.
        /// </summary>
        void OnCasterDied(Unit2 deadUnit)
        {
            deadUnit.GetSceneComponent<DeathComponent>().Died -= OnCasterDied;
            Ability3 wChildAbility = childAbilities[deadUnit];
            if (wChildAbility != null)
            {
                wChildAbility.Release();
            }

            childAbilities[deadUnit] = null;
        }

        /// <summary>
        /// Same event sequence as in the burst ability: pooled args wrap the bullet, the caster's
        /// abilities and modifiers are notified, the bullet's ordinal modifier is enabled, and the
        /// args go back to the pool.
        /// </summary>
        void RaiseBulletEvents(Unit2 caster, Unit2 child)
        {
            UnitEventArgs wEvent = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(child);
            caster.GetSceneComponent<AbilityCmp>().ForEach(ability => ability.RaiseEvent(Abilities2.Ability09, wEvent));
            caster.GetSceneComponent<UnitModifierCmp>().ForEach(modifier => modifier.RaiseEvent(ModifierTokens.TokenSierra, wEvent));
            child.GetSceneComponent<UnitModifierCmp>().EnableOrdinalModifier();
            Utils.ObjectPool<UnitEventArgs>.Release(wEvent);
        }

    }
}

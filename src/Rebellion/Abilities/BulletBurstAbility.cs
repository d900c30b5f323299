/*
 * Spawns rings of bullets around each resolved target, and can repeat each ring on a timer.
 * Execute builds one BurstContext per target, holding the spawn point, the owning unit and the
 * bullet data. It then builds one BurstShotContext per direction, and each one drives a
 * RepeatShots coroutine on the target's UnitController. That coroutine calls FireShot repeatedly
 * and then RemoveCoroutine. Every started coroutine is recorded in runningCoroutines together with
 * the controller that runs it, so Initialize can stop whatever is still running; coroutines that
 * finish remove their own entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Item;
using System;
using Rebellion.AssetBundles;
using KVLib;

namespace Rebellion.Abilities
{
	public class BulletBurstAbility : AbilityAction2
	{
		/// <summary>
		/// Maps each running shot coroutine to the controller it was started on, because
		/// StopCoroutine must be called on the same MonoBehaviour that started the coroutine.
		/// </summary>
		private Dictionary<Coroutine, UnitController> runningCoroutines = new Dictionary<Coroutine, UnitController>();

		/// <summary>
		/// Seconds between repeated shots; a value of zero or less makes RepeatShots fire only the
		/// first shot.
		/// </summary>
		float shotInterval;
		int damage;
		bool raiseEvent;

		int bulletId = -1;
		/// <summary>
		/// Total number of shots each direction fires, including the immediate first one.
		/// </summary>
		int repeatCount = 1;
		/// <summary>
		/// Number of directions, spaced evenly over a full circle.
		/// </summary>
		int burstCount = 1;
		/// <summary>
		/// Stays 0, meaning the bullets belong to the target, unless BulletOwner is exactly
		/// "CASTER", which sets it to 1.
		/// </summary>
		int bulletOwner;
		/// <summary>
		/// When false, bullets start at the target's position and the ring starts pointing along
		/// +x.
		/// </summary>
		bool shotByWeapon = true;
		
		public BulletBurstAbility( string name, KeyValue actionData, AbilityBase abilityContext ) : base( name, actionData, abilityContext )
		{
			ValueReader.TryGetInt( actionData[ "BulletId" ], ref bulletId );
			ValueReader.TryGetFloat( actionData[ "Interval" ], ref shotInterval );
			ValueReader.TryGetInt( actionData[ "Repeat" ], ref repeatCount );
			ValueReader.TryGetInt( actionData[ "Damage" ], ref damage );
			ValueReader.TryGetInt( actionData[ "Count" ], ref burstCount );
			ValueReader.TryGetBool( actionData[ "RaiseEvent" ], ref raiseEvent );
            ValueReader.TryGetBool(actionData["ShotByWeapon"], ref shotByWeapon);//武器から撃ち出すか

            string wValue = "";
			ValueReader.TryGetString(actionData[ "BulletOwner" ], ref wValue);
			if (wValue == "TARGET") { bulletOwner = 0; }
			else if (wValue == "CASTER") { bulletOwner = 1; }
		}

		public override void Execute( Unit2 eventUnit = null )
		{
			List< AbilityTarget > xUnitList = Utils.ListPool< AbilityTarget >.Get();
			TargetResolver.ResolveTargets( xUnitList, targetData, owner, context, eventUnit );

			foreach ( AbilityTarget target in xUnitList )
			{
				BurstContext burstContext = new BurstContext();
				burstContext.owner = this;
                Vector3 wFirepointDirection;
                if (shotByWeapon)
                {
                    // Uses weapon slot 0 of the target unit, not of the caster, so the burst
                    // leaves from the target's gun.
                    Rebellion.Item.WeaponItem wWeaponData = target.TargetUnit.GetSceneComponent<WeaponCmp>().GetWeapon(0);
                    Rebellion.Item.FireCmp wFireCmp = InstanceIdRegistry.Instance.GetItem(wWeaponData.InstanceId).GetComponent<FireCmp>();
                    // The origin is captured once here, so every repeat of this burst spawns at
                    // this point even if the unit moves later.
                    burstContext.origin = wFireCmp.Firepoint.position; //武器の射出地点
                    wFirepointDirection = wFireCmp.Firepoint.right;           //武器の向き
                }
                else
                {
                    burstContext.origin = (Vector3)target.GetPosition();//召喚位置
                    wFirepointDirection = Vector3.right;
                }


                // The owner decides the team the bullets spawn for and the unit whose abilities
                // and modifiers receive the bullet events.
                burstContext.caster = bulletOwner == 0 ? target.TargetUnit : context.GetCasterUnit();
				burstContext.bulletData = ConfigManager.Instance.GetBulletData( bulletId );

				UnitController unitController = target.TargetUnit.GetController();
                float wAngle = Mathf.Atan2( wFirepointDirection.y, wFirepointDirection.x );  //角度
                // Worked example: burstCount 4 gives a span of π/2, so shots leave at the
                // firepoint angle and at +90°, +180° and +270°. With burstCount 0 the loop below
                // never runs and nothing is fired.
                float span = 2f * Mathf.PI / burstCount;

				for ( int i = 0; i < burstCount; i++ )
				{
					BurstShotContext shot = new BurstShotContext();
					shot.context = burstContext;
                    float sA = wAngle + i * span;
					shot.direction = new Vector2( Mathf.Cos( sA ), Mathf.Sin( sA ));     
                    shot.coroutine = null;

					// StartCoroutine runs the iterator up to its first yield immediately, so the
					// first FireShot happens inside this call, before shot.coroutine is assigned.
					// RepeatShots always yields before onComplete, so RemoveCoroutine only runs
					// after the handle has been stored and added to runningCoroutines below.
					shot.coroutine = unitController.StartCoroutine(
						RepeatShots( repeatCount, shotInterval, shot.FireShot, shot.RemoveCoroutine ) );

					runningCoroutines.Add( shot.coroutine, unitController );
				}
			}
			Utils.ListPool< AbilityTarget >.Release( xUnitList );
		}

		public override void Initialize()
		{
			base.Initialize();

			// Stops every tracked coroutine whose controller still exists (a destroyed controller
			// compares equal to null). Stopped coroutines never reach onComplete, so the map is
			// cleared explicitly afterwards.
			foreach ( KeyValuePair< Coroutine, UnitController > running in runningCoroutines )
			{
				if ( running.Value != null ) running.Value.StopCoroutine( running.Key );
			}
			runningCoroutines.Clear();
		}


        /// <summary>
        /// Calls onShot once right away, then catches up on the remaining shots in fixed-update
        /// steps. Worked example with interval 0.05 and fixedDeltaTime 0.02: elapsed goes 0.02,
        /// 0.04, 0.06. The third step fires one shot and carries 0.01 over, so timing drift does
        /// not accumulate.
        /// </summary>
        public System.Collections.IEnumerator RepeatShots(int repeatCount, float interval, System.Action onShot, System.Action onComplete )
        {
            float elapsed = 0.0f;//時間カウンター
            onShot();//コールバック関数実行
            if ( repeatCount > 1 )
            {
                // (少数)秒経過を繰り返す
                int executedCount = 1;//実行回数カウンター
                while (executedCount < repeatCount) {
                    yield return new WaitForFixedUpdate();
                    {
                        elapsed += Time.fixedDeltaTime;
                        if ( interval > 0 )
                        {
                            //新たに処理すべき回数を算出し、時間ズレ分を累積時間から差し引く
                            if (elapsed >= interval)
                            {
                                int pendingCount = (int)(elapsed / interval); //追加実行される可能性がある回数
                                executedCount += pendingCount;
                                // Caps the total at repeatCount. With repeatCount 3, one shot done
                                // and elapsed 0.35 at interval 0.1, pendingCount is 3 and
                                // executedCount becomes 4, so pendingCount drops to 2.
                                if (executedCount > repeatCount)
                                {//追加実行回数の調整
                                    pendingCount -= executedCount - repeatCount;
                                }
                                //成功分のコールバック
                                for (int i = 0; i < pendingCount; i++)
                                {
                                    onShot();
                                }
                                //コールバック分の時間を引く
                                elapsed -= pendingCount * interval;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            yield return new WaitForFixedUpdate();
            {
                onComplete();//完了時のコールバック関数実行
            }
        }


		/// <summary>
		/// Passes the new bullet to the caster's abilities (Ability09) and modifiers (TokenSierra),
		/// then enables the bullet's ordinal modifier. The event args come from a pool and are
		/// released at the end, so handlers must not keep them.
		/// </summary>
		void RaiseBulletEvents( Unit2 caster, Unit2 child )
		{
			UnitEventArgs wEvent = Utils.ObjectPool<UnitEventArgs>.Get().Initialize( child );
			caster.GetSceneComponent< AbilityCmp >().ForEach( ability => ability.RaiseEvent( Abilities2.Ability09, wEvent ) );
			caster.GetSceneComponent< UnitModifierCmp >().ForEach( modifier => modifier.RaiseEvent( ModifierTokens.TokenSierra, wEvent ) );
			child.GetSceneComponent< UnitModifierCmp >().EnableOrdinalModifier();
			Utils.ObjectPool<UnitEventArgs>.Release( wEvent );
		}

		/// <summary>
		/// Data shared by every shot direction for one target within one Execute call.
		/// </summary>
		sealed class BurstContext
		{
			public BulletData bulletData;
			public Unit2 caster;
			public Vector3 origin;
			public BulletBurstAbility owner;
		}


		/// <summary>
		/// Per-direction state; its two methods are the callbacks passed to RepeatShots.
		/// </summary>
		sealed class BurstShotContext
		{
			public Vector2 direction;
			public Coroutine coroutine;

			public BurstContext context;

			public void FireShot()
			{
				// Each call spawns a fresh bullet unit for the caster's team at the stored origin,
				// with damage taken from the owning ability.
				UnitController bulletUnit = UnitSpawnRoot.Instance.SpawnUnit( context.bulletData.Prefab, context.bulletData.Id, context.caster.Team, context.origin );
				bulletUnit.GetComponent<DeathComponent>().DestoryOnDeath = true;
				BulletCmp ShotBullet = bulletUnit.GetComponent< BulletCmp >();
				bulletUnit.Owner = context.caster;
				ShotBullet.Damage = context.owner.damage;
				ShotBullet.StartMoveBullet( direction );
                ShotBullet.AdjustShadowPosition(0.75f);//弾に落下位置を合わせる

                if ( context.owner.raiseEvent )
				{
					context.owner.RaiseBulletEvents( context.caster, bulletUnit.Data );
				}
			}

			public void RemoveCoroutine()
			{
				context.owner.runningCoroutines.Remove( coroutine );
			}
		}
	}
}

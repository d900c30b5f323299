/*
 * Builds and drives the visible weapon model. Init instantiates the rank-specific model prefab
 * under this object and attaches the weapon data. It also routes the FireCmp firepoint and the
 * owner's aim transform to the GunPoint child and, for swords, registers the model's trigger
 * detectors. Play runs the Spine attack clip and returns a promise. That promise resolves true on
 * completion, or false if the entry ends first or the weapon is unequipped. OnAim rotates the
 * parent toward the aim direction.
 */
using Rebellion.AssetBundles;
using Promises;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 武器モデルを担ってるやつ
	/// </summary>
	public sealed class WeaponModelCmp : WeaponComponent, IChargeable, AnimationPlayer, IAimable, IUnequipListener
	{
		public string ModelAsset;
		public string AttackAniamtionName = "attack";

		WeaponAttacher _attacher;
		SkeletonAnimation _skeletonAnimation;

		Promise2<bool> _promise;

		WeaponItem _weaponData;
		float _time;

		public void Init(WeaponItem weaponData, Unit2 entity)
		{
			_weaponData = weaponData;

			// Loads the asset at hero/<ModelAsset>_<Rank>, so rank 2 picks the _2 variant.
			var model = GameObject.Instantiate(
				AssetBundleManager.LoadAsset<GameObject>($"hero/{ModelAsset}_{entity.Rank}"),
				transform);
			model.name = "Model";
			_attacher = model.GetComponent<WeaponAttacher>();
			_skeletonAnimation = model.GetComponent<SkeletonAnimation>();
			_attacher.AttachWeapon(weaponData.WeaponData);

			// 銃口があるなら...
			var fireCmp = GetComponent<FireCmp>();
			if (fireCmp)
			{
				// The firepoint and the owner's AimTransform both point at the GunPoint child, so
				// shots and aiming share one origin on the model.
				var gunPoint = model.transform.Find("GunPoint");
				fireCmp.Firepoint = gunPoint;

				// 射撃ポジションを設定
				var modelCmp = entity.GetSceneComponent<ModelCmp>();
				modelCmp.AimTransform = gunPoint;
			}

			if (weaponData.WeaponKind == WeaponKind.Sword)
			{
				var swordCollision = GetComponent<SwordCollisionCmp>();
				if (swordCollision)
				{
					swordCollision.SetDetectors(model.GetComponentsInChildren<TriggerEventDetector>());
				}
			}
		}

		public IPromise<bool> Play(System.Action hit, float attackPerSpeed)
		{
			var promise = new Promise2<bool>();
			// Only the latest play's promise is tracked; Complete settles the current one, End
			// settles its own.
			_promise = promise;

			// 速さに合わせてスキの時間を調整
			var animSpeedScale = attackPerSpeed * 0.7f;

			var entry = _skeletonAnimation.state.SetAnimation(0, AttackAniamtionName, false);
			// With attackPerSpeed 1 this gives 0.7, so a 0.35 s clip gets TimeScale 0.5.
			entry.TimeScale = entry.Animation.Duration / animSpeedScale;

			// 発射待機時間を計算
			_time = Time.time;

			// 発射したとき
			if (hit != null)
			{
				// hit runs once for each Spine event this entry fires.
				entry.Event += (e, p) =>
				{
					hit();
				};
			}

			// 終了時
			entry.Complete += e =>
			{
				if (_promise != null)
				{
					if (_promise.CurState == EPromiseState.Pending)
					{
						_promise.Resolve(true);
					}
					_promise = null;
				}
			};

			// End fires when the entry stops being applied, for example when a later Play replaces
			// it, and a still-pending promise then resolves false.
			entry.End += e =>
			{
				if (promise.CurState == EPromiseState.Pending)
				{
					promise.Resolve(false);
				}
				if (_promise == promise)
				{
					_promise = null;
				}
			};

			_skeletonAnimation.state.AddEmptyAnimation(entry.TrackIndex, 0.1f, entry.Animation.Duration);
			return promise;
		}

		/// <summary>
		/// エイムされた
		/// </summary>
		/// <param name="dir"></param>
		public void OnAim(UnityEngine.Vector2 dir)
		{
			var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			transform.parent.rotation = Quaternion.Euler(0, 0, angle);
		}

		public void OnUnequip(Unit2 entity)
		{
			if (_promise != null)
			{
				// Only a pending promise is resolved and cleared here.
				if (_promise.CurState == EPromiseState.Pending)
				{
					_promise.Resolve(false);
					_promise = null;
				}
			}
		}
	}
}

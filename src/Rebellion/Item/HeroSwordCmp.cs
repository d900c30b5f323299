/*
 * Sword that plays its own Spine attack clip and turns toward the aim direction. Init attaches the
 * weapon's data through WeaponAttacher. Play sets the attack clip on track 0 and queues an empty
 * animation after it.
 */
using Promises;
using Spine;
using Spine.Unity;
using System;
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace Rebellion.Item
{
	/// <summary>
	/// 剣武器
	/// </summary>
	public sealed class HeroSwordCmp : SwordCmp, AnimationPlayer
	{
		[AnimationReference("", "", true, false)] public string AttackAniamtionName;

		WeaponAttacher _attacher;
		SkeletonAnimation _skeletonAnimation;

		protected override void Awake()
		{
			base.Awake();
			_attacher = GetComponent<WeaponAttacher>();
			_skeletonAnimation = GetComponent<SkeletonAnimation>();
		}

		public IPromise<bool> Play(Action hit, float attackPerSpeed)
		{
			// スキの時間
			var animSpeedScale = attackPerSpeed * 0.7f;

			var entry = _skeletonAnimation.state.SetAnimation(0, AttackAniamtionName, false);
			// With attackPerSpeed 1, animSpeedScale is 0.7, so a 0.35 s clip gets TimeScale 0.5
			// and runs for 0.7 s.
			entry.TimeScale = entry.Animation.Duration / animSpeedScale;
			_skeletonAnimation.state.AddEmptyAnimation(entry.TrackIndex, 0.1f, animSpeedScale);
			return null;
		}

		public override void Init(WeaponItem weaponData, Unit2 entity)
		{
			base.Init(weaponData, entity);
			_attacher.AttachWeapon(weaponData.WeaponData);
		}

		/// <summary>
		/// 自信を回転する
		/// </summary>
		/// <param name="dir"></param>
		public void Turn(Vector2 dir)
		{
			// Angle in degrees from the positive X axis, so dir (0,-1) gives -90. The rotation
			// goes on the parent, which turns everything under it.
			var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			transform.parent.rotation = Quaternion.Euler(0, 0, angle);
		}
	}
}

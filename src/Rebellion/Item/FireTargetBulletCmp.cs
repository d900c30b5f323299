/*
 * Aims bullets at a found target: OnFindTarget stores that unit's ModelCmp, and AimDirection then
 * points from the fire point to its body bounds centre. Once OnLoseTarget clears it, which happens
 * whatever unit is passed in, AimDirection falls back to the base direction.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// ターゲットがいたらそっちに向けて発射する
	/// </summary>
	public sealed class FireTargetBulletCmp : FireBulletCmp, ITargetListener, IAimProvider
	{
		ModelCmp _target;

		public override Vector2 AimDirection
		{
			get
			{
				if (_target != null)
				{
					return (_target.BodyBounds.center - _firepoint.position).normalized;
				}
				return base.AimDirection;
			}
		}

		public void OnFindTarget(Unit2 other)
		{
			_target = other.GetSceneComponent<ModelCmp>();
		}

		public void OnLoseTarget(Unit2 other)
		{
			_target = null;
		}
	}
}

/*
 * Charge that shows more moons on its StarSystemChargeEffect as the charge fills. Begin resets the
 * moon count to zero, but only after the base charge has started. Update then raises the count to
 * match the current percent.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// チャージ開始する長さによって月がでるのが決まる特殊チャージ
	/// </summary>
	public sealed class StarSystemChargeCmp : ChargeCmp
	{
		StarSystemChargeEffect _starSystemChargeEffect;

		protected override void Awake()
		{
			base.Awake();
			_starSystemChargeEffect = StorageEffect.GetComponent<StarSystemChargeEffect>();
		}

		public override bool Begin(float duration)
		{
			// チャージ開始
			if (!base.Begin(duration))
			{
				return false;
			}

			// チャージに応じた月数を求める
			_starSystemChargeEffect.MoonCount = 0;
			_starSystemChargeEffect.UpdateMoonCount();
			return true;
		}

		protected override void Update()
		{
			base.Update();
			// チャージに応じた月数を求める
			var maxMoon = (int)(CurrentPercent * _starSystemChargeEffect.MaxMoonBulletCount);
			if (maxMoon > _starSystemChargeEffect.MoonCount)
			{
				_starSystemChargeEffect.MoonCount = maxMoon;
				_starSystemChargeEffect.UpdateMoonCount();
			}
		}
	}
}

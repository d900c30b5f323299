/*
 * Runs a gold gamble with a fox trader. Awake hooks the Pickable events. A pickup prices the
 * gamble from the current chapter and region, checks the unit's gold, and opens a confirm popup
 * that pauses the game. Confirming charges the gold, sets _generateReward so later pickups only
 * get taunt lines, and schedules DropItem 1.5 s later to maybe pay back coins. _curRole and
 * _goldCmp carry the paying unit from OnPickUp to TakeReward or the cancel action, which both
 * clear them.
 */
using UnityEngine;

using Rebellion.Item;
using Spine.Unity;
using KVLib;
using Rebellion.Abilities;

namespace Rebellion
{
	public class FoxyTrader2Controller : MonoBehaviour
	{
		/// <summary>
		/// Taunt lines shown in turn after the reward is taken.
		/// </summary>
		string[] _claims = new string[]
		{
			"此路是我开",
			"此树是我栽",
			"要打此处过",
			"留下买路财"
		};

		SkeletonAnimation _skeletonAnimation;
		Pickable _pickable;

		UnitController _curRole;
		GoldCmp _goldCmp;
		int _costToSampleRandomItem;

		bool _generateReward;
		int _sayCounter;

		void Awake ()
		{
			var masterTransform = transform.Find("Master");
			if (masterTransform)
			{
				_skeletonAnimation = masterTransform.GetComponent<SkeletonAnimation>();
			}
			_pickable = GetComponent<Pickable>();
			_pickable.OutlineEvent += this.EnableOutLine;
			_pickable.PickedUpEvent += this.OnPickUp;
			_pickable.ExitRangeEvent += this.OnOutOfRange;
			_generateReward = false;
			_sayCounter = 0;
		}

		void OnEnable()
		{
			// The state null check guards against the animation not being set up yet when the
			// object is enabled.
			if (_skeletonAnimation && _skeletonAnimation.state != null)
			{
				_skeletonAnimation.state.SetAnimation(0, "idle", true);
			}
		}

		public void PopDialog(string text, Vector2 pos)
		{
			var box = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
			box.PopDialogAutoHide(text, pos, 0.5f);
		}

		/// <summary>
		/// Called only from the popup's OK action, after time scale is back to 1, so the 1.5 s
		/// Invoke delay runs in normal time.
		/// </summary>
		void TakeReward()
		{
			this._generateReward = true;
			if (_skeletonAnimation)
			{
				_skeletonAnimation.state.SetAnimation(0, "idle2", false);
			}

			// 拿钱动作完成触发掉落。

			if (this._curRole != null)
			{
				if (this._goldCmp != null)
				{
					// Charges the price worked out in OnPickUp. The popup pauses the game, so it
					// cannot be recalculated in between.
					this._goldCmp.ConsumeGold(_costToSampleRandomItem);
					this._goldCmp = null;
				}
				this._curRole = null;
			}
			Invoke("DropItem", 1.5f);
		}

		void DropItem()
		{
			float angle = Random.Range(0f, 2 * Mathf.PI);
			Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			// Index 1 (weight 0.4) matches no case below, so that outcome drops nothing and only
			// resets the animation.
			float[] shakeRateTo = new float[] { 0.5f, 0.4f, 0.1f };
			int resultShakeType = Utils.RandomHelper.WeightedIndex(shakeRateTo);
			switch (resultShakeType)
			{
				case 0:
					{
						//给你一袋金币
						Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("给你，给你", this.transform.position + new Vector3(0f, 1.36f), 0.85f);
						// Pays back 1.5 times the cost, truncated: a cost of 100 gives 150 coins,
						// scattered in the random direction dir.
						MapSystem.Instance2.DropItemManager.SpawnSpreadCoins(this.transform.position, (int)(_costToSampleRandomItem * 1.5f), dir * 5f, 15f, 3f);

						break;
					}
				case 2:
					{
						Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("给你，给你", this.transform.position + new Vector3(0f, 1.36f), 0.85f);
						// The rarest outcome (weight 0.1) pays back double: a cost of 100 gives
						// 200 coins.
						MapSystem.Instance2.DropItemManager.SpawnSpreadCoins(this.transform.position, (int)(_costToSampleRandomItem * 2f), dir * 5f, 15f, 3f);
						break;
					}
			}
			if (_skeletonAnimation && _skeletonAnimation.state != null)
			{
				_skeletonAnimation.state.SetAnimation(0, "idle", true);
			}
		}

		private void CalculateValueToSampleRandomEquip ()
		{
			// Price is the config base price for the current chapter and region.
			Chapter chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
			this._costToSampleRandomItem = ConfigManager.Instance.ItemPrices.GetBasePrice(chapter);
		}

		public void OnPickUp(UnitController role)
		{
			if (_generateReward)
			{
				// Cycles through the claims: with 4 lines the counter reads 0,1,2,3 and then wraps
				// to 0.
				PopDialog(this._claims[this._sayCounter++], this.transform.position + Vector3.up * 2);
				this._sayCounter %= this._claims.Length;
				return;
			}
			this._curRole = role;
			if (this._curRole != null)
			{
				this._goldCmp = this._curRole.GetComponent<GoldCmp>();
				if (this._goldCmp == null)
				{
					Debug.LogError("not find GoldCmp");
					return;
				}
			}
			this.CalculateValueToSampleRandomEquip();
			// The gamble is refused when the price is above current gold. Equal gold is enough.
			if (this._costToSampleRandomItem > this._goldCmp.CurrentGold())
			{
				PopDialog(LocalizationManager.Translate("foxy_trader_refuse"), this.transform.position + Vector3.up * 2);
				return;
			}
			this.PlayerChoose ();
		}


		public void PlayerChoose ()
		{
			// Pauses the game while the popup is open. Both actions set the time scale back to 1.
			Time.timeScale = 0;
			Popup popup = Popup.Create ("是否用" + this._costToSampleRandomItem + "金币来一发？");
			popup.AddAction (LocalizationManager.Translate("button_ok"), ()=>{
				Singleton<SoundManager>.Instance.PlaySound (9008, false);
				Time.timeScale = 1;
				TakeReward ();
			});
			// Cancel drops the cached unit and gold component without charging, so a later pickup
			// starts over.
			popup.AddAction (LocalizationManager.Translate("button_cancel"), ()=>{ 
				Time.timeScale = 1;
				this._curRole = null; 
				this._goldCmp = null; 
			});
		}
		
		private void OnOutOfRange(UnitController role)
		{
		}

		public void EnableOutLine(bool enbale)
		{
		}
	}
}

/*
 * Sells one mystery item for gold through a fox trader. The flow matches the second trader: Awake
 * hooks Pickable, OnPickUp prices by chapter and region and checks gold, PlayerChoose pauses
 * behind a confirm popup, and TakeReward charges the gold and schedules DropItem 1.5 s later. The
 * price comes from GetBuyPrice. DropItem picks one of five reward kinds from the static
 * _chanceTypes weights. After the purchase, _generateReward stays set, so further pickups only
 * cycle taunt lines.
 */
using System.Collections.Generic;
using UnityEngine;

using Rebellion.Item;
using Spine.Unity;
using KVLib;

namespace Rebellion
{
	public class FoxyTraderController : MonoBehaviour
	{
		/// <summary>
		/// Five lines, so the taunt counter wraps after index 4.
		/// </summary>
		string[] _claims = new string[]
		{
			"呔",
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


		void TakeReward()
        {
            // Set before anything else, so a pickup during the 1.5 s wait already gets a taunt
            // instead of a second sale.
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
					this._goldCmp.ConsumeGold(_costToSampleRandomItem);
					this._goldCmp = null;
				}
				this._curRole = null;
			}
			Invoke("DropItem", 1.5f);
        }

		/// <summary>
		/// Weights per reward kind, in switch order: weapon 25, ammo 5, ornament 15, ability 50,
		/// life flask 5. They sum to 100, so each reads as a percentage share.
		/// </summary>
		private static float[] _chanceTypes = new float[] { 25f, 5f, 15f, 50f, 5f };
        
		void DropItem()
        {
            int resultShakeType = Utils.RandomHelper.WeightedIndex(_chanceTypes);
            switch (resultShakeType)
            {
                // Builds a chest request for exactly one weapon in the current chapter and region,
                // opens it, and drops the weapon with a slot count based on the chapter and the
                // current unit's HasBetterChest.
                case 0:
                    {
						//一件史诗武器
						MapDef mapDef = new MapDef();
						mapDef.mapId = new int[] { MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex};
						ChestResult weaponChest = ConfigManager.Instance.GetChest(mapDef, new ChestItemRequest[]{
							new ChestItemRequest()
							{
								RequestedKind = Rebellion.Item.ItemKind.Weapon,
								RequestedWeight = 1f,
							},
						}, false);
						ChestReward equipConfig = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, weaponChest, false);
						int weaponSlotCount = ConfigManager.Instance.CalcWeaponSlotCount(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.CurrentUnit.HasBetterChest);
						MapSystem.Instance2.DropItemManager.DropWeapon(equipConfig.Id, 1, weaponSlotCount, this.transform.position);
						break;
                    }
				case 1:
					// //给你技能
					Utils.RandomHelper.WeightedIndex(new float[] { 70f, 30f});
					MapSystem.Instance2.DropItemManager.DropAmmo(this.transform.position, this.RandomOutPos(), 0);
					break;
				case 2:
					{
						//给你一件装备
						MapDef mapDef = new MapDef();
						mapDef.mapId = new int[] { MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex};
						ChestResult chest = ConfigManager.Instance.GetChest(mapDef, new ChestItemRequest[]{
							new ChestItemRequest()
							{
								RequestedKind = Rebellion.Item.ItemKind.Ornament,
								RequestedWeight = 1f,
							},
						}, false);
						ChestReward index = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest, false);
						MapSystem.Instance2.DropItemManager.DropOrnament(this.transform.position, index.Id, this.RandomOutPos());
						break;
					}
				case 3:
					// Draws one ability from the "basic" category. If the pool returns nothing,
					// this outcome drops nothing.
					List<KeyValue> abilityCategories = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(1, new string[] { "basic"});
					if (abilityCategories.Count > 0)
					{
                        int abilityId = ConfigManager.Instance.GetRandomItemAbilityId(abilityCategories[0].Key);
                        MapSystem.Instance2.DropItemManager.DropAbility((Vector2)transform.position, abilityId, this.RandomOutPos(), false);
                    }
                    break;
				case 4:
					{
						//给你宝石
						int gemLv = Utils.RandomHelper.WeightedIndex(new float[] { 80f, 20f});
						MapSystem.Instance2.DropItemManager.DropLifeFlask(this.transform.position, this.RandomOutPos(), gemLv);
						break;
					}
            }
            // Returns to the looping idle after the one-shot "idle2" that TakeReward started.
            if (_skeletonAnimation && _skeletonAnimation.state != null)
            {
                _skeletonAnimation.state.SetAnimation(0, "idle", true);
            }
        }

		/// <summary>
		/// Returns (-r, -r, -10) with r in [1, 2), for example r = 1.5 gives (-1.5, -1.5, -10). The
		/// first random draw is discarded.
		/// </summary>
		Vector3 RandomOutPos ()
		{
			UnityEngine.Random.Range (0f, 2 * Mathf.PI);
			float r = UnityEngine.Random.Range(1f, 2f);
			return new Vector3 (-r, -r, -10);
		}

		private void CalculateValueToSampleRandomEquip ()
		{
			Chapter chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
			// Uses the buy price for the chapter and region, while the other fox trader uses the
			// base price.
			this._costToSampleRandomItem = ConfigManager.Instance.ItemPrices.GetBuyPrice(chapter);
		}

		public void OnPickUp(UnitController role)
		{
			if (_generateReward)
			{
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
			// Price above current gold refuses the sale. Exactly enough gold is accepted.
			if (this._costToSampleRandomItem > this._goldCmp.CurrentGold())
			{
				PopDialog(LocalizationManager.Translate("foxy_trader_refuse"), this.transform.position + Vector3.up * 2);
				return;
			}
			this.PlayerChoose ();
		}

		public void PlayerChoose ()
		{
			// Pauses the game until one of the popup actions resets the time scale to 1.
			Time.timeScale = 0;
			Popup popup = Popup.Create ("是否用" + this._costToSampleRandomItem + "金币交换一个神秘物品？");
			popup.AddAction (LocalizationManager.Translate("button_ok"), ()=>{
				Singleton<SoundManager>.Instance.PlaySound (9008, false);
				Time.timeScale = 1;
				TakeReward ();
			});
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

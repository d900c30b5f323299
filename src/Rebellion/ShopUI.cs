/*
 * The shop window copies the player's diamond, gold and ticket counts into properties bound with
 * UnityWeld, and fills its item slots from a ShopManager2 request. Start reads the current totals
 * from PlayerData, then subscribes to the DiamondUpdate, GoldUpdate and TicketUpdate events that
 * keep them current. OnDestroy removes the same three listeners.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;


namespace Rebellion
{
	[Binding]
	public sealed class ShopUI : NotifyPropertyWindow
	{
		private int _Diamond;
		private int _Gold;
		private int _Ticket;

		/// <summary>
		/// Item slots, filled in order by InitShopItem from the requested list.
		/// </summary>
		public ShopItem[] items;

		[Binding]
		public int Diamond
		{
			get { return _Diamond; }
			set
			{
				// An equal value returns early, so no change notification is raised.
				if (_Diamond == value)
					return;
				_Diamond = value;
				RaisePropertyChanged2("Diamond");
			}
		}

		[Binding]
		public int Gold
		{
			get { return _Gold; }
			set
			{
				if (_Gold == value)
					return;
				_Gold = value;
				RaisePropertyChanged2("Gold");
			}
		}

		[Binding]
		public int Ticket
		{
			get { return _Ticket; }
			set
			{
				if (_Ticket == value)
					return;
				_Ticket = value;
				RaisePropertyChanged2("Ticket");
			}
		}

		// Use this for initialization
		private void Start()
		{
			InitPlayerData();
			PlayerData data = ModuleLocator.Get<PlayerData>();
			EventBus.AddListener<int>("DiamondUpdate", HandleDiamondData);
			EventBus.AddListener<int>("GoldUpdate", HandleGoldData);
			updateTickets(data.Ticket);
			EventBus.AddListener<int>("TicketUpdate", updateTickets);
			GetItemDataFromNet();
		}

		protected override void OnDestroy()
		{
			EventBus.RemoveListener<int>("DiamondUpdate", HandleDiamondData);
			EventBus.RemoveListener<int>("TicketUpdate", updateTickets);
			EventBus.RemoveListener<int>("GoldUpdate", HandleGoldData);
			base.OnDestroy();
		}

		private void InitPlayerData()
		{
			PlayerData data = ModuleLocator.Get<PlayerData>();
			Diamond = data.Diamond;
			Gold = data.Gold;
		}

		private void HandleDiamondData(int diamond)
		{
			Diamond = diamond;
		}

		private void HandleGoldData(int gold)
		{
			Gold = gold;
		}

		/// <summary>
		/// Receives the TicketUpdate value and stores it as the ticket count.
		/// </summary>
		private void updateTickets(int gold)
		{
			Ticket = gold;
		}

		private void GetItemDataFromNet()
		{
			ShopManager2 sdm = ModuleLocator.Get<ShopManager2>();
			sdm.RequestList(InitShopItem);
		}

		/// <summary>
		/// Each tip helper shows a translated toast under the window's parent at the given object's
		/// position, with the arrow pointing up and 0.3 as the last argument.
		/// </summary>
		public void ShowTicketTip(GameObject ui)
		{
			MessageToast.Create(transform.parent, LocalizationManager.Translate("ticket_des_tip"), ui.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
		}

		public void ShowGoldTip(GameObject ui)
		{
			MessageToast.Create(transform.parent, LocalizationManager.Translate("gold_des_tip"), ui.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
		}

		public void ShowDiamondTip(GameObject ui)
		{
			MessageToast.Create(transform.parent, LocalizationManager.Translate("diamond_des_tip"), ui.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
		}

		private void InitShopItem(List<ShopOffer> dataTemp)
		{
			ShopOffer[] temp = dataTemp.ToArray();
			// A count mismatch is only logged. Extra offers are ignored and surplus slots keep
			// their old data, so with 3 offers and 5 slots only slots 0 to 2 are set.
			if (temp.Length != items.Length)
			{
				Debug.LogError("shop item count not right." + temp.Length + "," + items.Length);
			}
			for (int i = 0; i < items.Length; i++)
			{
				if (i <= temp.Length - 1)
				{
					items[i].SetData(temp[i]);
				}
			}
		}
	}
}

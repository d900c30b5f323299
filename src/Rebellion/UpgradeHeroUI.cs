/*
 * Builds the hero upgrade screen: HeroViewModel pairs each configured hero with whether the player
 * has unlocked it, and UpgradeHeroUI exposes that list plus the player's diamond and gold counts
 * as bindable properties. Awake seeds the currency values and subscribes to update events that
 * OnDestroy removes; Start fills the list once; selecting a hero item forwards its id to the info
 * panel.
 */
using BehaviorDesigner.Runtime.Tasks;
using Rebellion;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class HeroViewModel
	{
		[Binding]
		public bool Unlocked { get; set; }
		public HeroData Data { get; private set; }

		public HeroViewModel (HeroData data, bool unlocked)
		{
			this.Data = data;
			Unlocked = unlocked;
		}
	}

	[Binding]
	public class UpgradeHeroUI : NotifyPropertyWindow
	{
		[Binding]
		public ObservableList<HeroViewModel> Items {
			get { return items; }
		}

		[Binding]
		public int Soul {
			get { return soul; }
			set
			{
				// Skipping equal values means an event that repeats the current amount raises no
				// change notification.
				if (soul == value) return;
				soul = value;
				RaisePropertyChanged2(nameof(Soul));
			}
		}
		[Binding]
		public int Gold {
			get { return gold; }
			set
			{
				if (gold == value) return;
				gold = value;
				RaisePropertyChanged2(nameof(Gold));
			}
		}

		ObservableList<HeroViewModel> items = new ObservableList<HeroViewModel>();
		int soul;
		int gold;

		HeroInfoUI heroInfoPanel;
		void Awake ()
		{
			heroInfoPanel = transform.Find ("scale/HeroInfoPanel").GetComponent<HeroInfoUI> ();
			var player = ModuleLocator.Get<PlayerData> ();
			// Soul is fed from the player's Diamond count, here and in OnDiamondUpdate.
			Soul = player.Diamond;
			Gold = player.Gold;
			EventBus.StartListening<int> ("DiamondUpdate", OnDiamondUpdate);
			EventBus.StartListening<int> ("GoldUpdate", OnGoldUpdate);
		}

		void OnDestroy()
		{
			EventBus.StopListening<int> ("DiamondUpdate", OnDiamondUpdate);
			EventBus.StopListening<int> ("GoldUpdate", OnGoldUpdate);
		}

		void Start ()
		{

			foreach(var kv in ConfigManager.Instance.GetHeroData())
			{
				bool unlocked = false;
				var heroData = ModuleLocator.Get<PlayerData> ().FindHeroById(kv.Key);
				// A hero counts as unlocked only if the player has a record for it with a level
				// above zero; a missing record or level 0 leaves it locked.
				if (heroData != null && heroData.Level > 0)
				{
					unlocked = true;
				}
				else
				{
					unlocked = false;
				}
				HeroViewModel vm = new HeroViewModel(kv.Value,unlocked);
				items.Add (vm);
			}

		}

		void OnDiamondUpdate(int amount)
		{
			Soul = amount;
		}

		void OnGoldUpdate(int amount)
		{
			Gold = amount;
		}

		public void SetHero(int heroId)
		{
			heroInfoPanel.SetHero(heroId);
		}

		public void OnHeroSelected(GameObject obj)
		{
			Singleton<SoundManager>.Instance.PlaySound(9008, false);
			var heroData = obj.GetComponent<Template> ().GetViewModel ()as HeroViewModel;
			Debug.LogFormat ("Select {0},{1}", heroData.Data.Name, heroData.Data.Id);
			SetHero (heroData.Data.Id);
		}
	}
}

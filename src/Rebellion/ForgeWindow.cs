/*
 * Runs a forge screen with three tabs for weapons, ornaments and components, each backed by its
 * own entry-pool singleton and config lookups. A toggle calls UpdateState, which stores the tab in
 * the static _selectPanel, refills the scroll list and selects cell 0. OnSelected then routes to
 * one of three panel methods. These fill the bound properties (name, stats, prices, icon tint) and
 * show the unlock button, the make button with a parts bar, or neither, depending on the entry's
 * ForgeItemState. The Unlock and Make buttons dispatch by _selectPanel again, check diamonds or
 * gold and parts against the upgrade tables, play a recycled effect and commit through PlayerData.
 * Ids built while the window is open are collected per tab and posted as notifications when it
 * closes, and the currency fields follow the GoldUpdate and DiamondUpdate events.
 */
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.Item;
using KVLib;
using Rebellion.AssetBundles;
using TMPro;
using UnityWeld.Binding;

namespace Rebellion
{
	/// <summary>
	/// Members marked [Binding] are read by UnityWeld data binding, and every bound property setter
	/// calls RaisePropertyChanged2 so the bound views refresh.
	/// </summary>
	[Binding]
	public sealed class ForgeWindow : NotifyPropertyWindow
	{
		/// <summary>
		/// Holds the active tab: 0 for weapons, 1 for ornaments, 2 for components and -1 for none.
		/// It is static, so it outlives the instance. OnDestroy sets it back to -1 so that the next
		/// window's Start, which calls UpdateState(0), sees a change and builds the list. If it
		/// stayed 0, UpdateState(0) would return at once and leave the list empty.
		/// </summary>
		public static int _selectPanel = -1;
		
		[SerializeField]
		private LoopScrollRect _scrollRect;
		[SerializeField]
		private RectTransform _outlineTrans;
		[SerializeField]
		private GameObject _weaponPanelObj;
		public GameObject propertyPanel;

		public Text desText;
		[SerializeField]
		private WeaponImageResize _weaponIconResize;

		/// <summary>
		/// Holds the outline size read in Start before any selection. OnSelected writes it back
		/// before each attach, so every cell gets the outline at this size.
		/// </summary>
		private Vector2 _outlineSizeDelta;

		private string _unlockedWeaponCount;
		/// <summary>
		/// Set only to the empty string, in UpdateState.
		/// </summary>
		[Binding]
		public string UnlockedWeaponCount {
			get {
				return this._unlockedWeaponCount;
			}
			set {
				this._unlockedWeaponCount = value;
				this.RaisePropertyChanged2("UnlockedWeaponCount");
			}
		}

		private string _infoText;
		[Binding]
		public string InfoText {
			get {
				return this._infoText;
			}
			set {
				this._infoText = value;
				this.RaisePropertyChanged2("InfoText");
			}
		}

		/// <summary>
		/// Diamond, Gold, PriceGold, IconMaterial and IconColor skip the notification when the
		/// value is unchanged. PriceDiamond, WeaponIcon, WeaponName, InfoText and
		/// UnlockedWeaponCount raise it on every set.
		/// </summary>
		private int _diamond;
		[Binding]
		public int Diamond {
			get {
				return this._diamond;
			}
			set {
				if (this._diamond == value)
					return;
				this._diamond = value;
				this.RaisePropertyChanged2("Diamond");
			}
		}

		private int _gold;
		[Binding]
		public int Gold {
			get {
				return this._gold;
			}
			set {
				if (this._gold == value)
					return;
				this._gold = value;
				this.RaisePropertyChanged2("Gold");
			}
		}

		private int _priceGold;
		[Binding]
		public int PriceGold {
			get {
				return this._priceGold;
			}
			set {
				if (this._priceGold == value)
					return;
				this._priceGold = value;
				this.RaisePropertyChanged2("PriceGold");
			}
		}

		private int _priceDiamond;
		[Binding]
		public int PriceDiamond {
			get {
				return this._priceDiamond;
			}
			set {
				this._priceDiamond = value;
				this.RaisePropertyChanged2("PriceDiamond");
			}
		}

		private Sprite _weaponIcon;
		[Binding]
		public Sprite WeaponIcon {
			get {
				return this._weaponIcon;
			}
			set {
				this._weaponIcon = value;
				this.RaisePropertyChanged2("WeaponIcon");
			}
		}

		private Material _iconMaterial;
		[Binding]
		public Material IconMaterial {
			get {
				return this._iconMaterial;
			}
			set {
				if (this._iconMaterial == value)
					return;
				this._iconMaterial = value;
				this.RaisePropertyChanged2("IconMaterial");
			}
		}

		private Color _iconColor;
		[Binding]
		public Color IconColor {
			get {
				return this._iconColor;
			}
			set {
				if (this._iconColor == value)
					return;
				this._iconColor = value;
				this.RaisePropertyChanged2("IconColor");
			}
		}

		private string _weaponName;
		[Binding]
		public string WeaponName {
			get {
				return this._weaponName;
			}
			set {
				this._weaponName = value;
				this.RaisePropertyChanged2("WeaponName");
			}
		}

		private string _weaponAttack;
		[Binding]
		public string WeaponAttack {
			get {
				return this._weaponAttack;
			}
			set {
				// Because of the null check, the first assignment always raises the change, and
				// after that only a different string does. AttackSpeed, Ammo and Accuracy use the
				// same guard.
				if (this._weaponAttack != null && this._weaponAttack.Equals(value))
					return;
				this._weaponAttack = value;
				this.RaisePropertyChanged2("WeaponAttack");
			}
		}

		private string _attackSpeed;
		[Binding]
		public string AttackSpeed {
			get {
				return this._attackSpeed;
			}
			set {
				if (this._attackSpeed != null && this._attackSpeed.Equals(value))
					return;
				this._attackSpeed = value;
				this.RaisePropertyChanged2("AttackSpeed");
			}
		}

		private string _ammo;
		[Binding]
		public string Ammo {
			get {
				return this._ammo;
			}
			set {
				if (this._ammo != null && this._ammo.Equals(value))
					return;
				this._ammo = value;
				this.RaisePropertyChanged2("Ammo");
			}
		}

		private string _accuracy;
		[Binding]
		public string Accuracy {
			get {
				return this._accuracy;
			}
			set {
				if (this._accuracy != null && this._accuracy.Equals(value))
					return;
				this._accuracy = value;
				this.RaisePropertyChanged2("Accuracy");
			}
		}

		/// <summary>
		/// These child objects are found by path in Start. The panel methods depend on them, so no
		/// selection can be drawn before Start has run.
		/// </summary>
		private GameObject _weaponTitleText;
		private GameObject _combinationTitleText;
		private GameObject _componentTitleText;
		private GameObject _makeBtnObj;
		private GameObject _unlockBtnObj;
		private GameObject _partPanel;
		private Image _partIcon;
		private Image _barIcon;
		private TextMeshProUGUI _countValueText;
		private Button _makeBtn;
		private GameObject _diamondBtnObj;
		private GameObject _freeBtnObj;

		void Awake()
		{
			// These are the diamond price and the free tip under the unlock button. OnWeaponPanel
			// swaps them for one entry id, while the ornament and component panels always show the
			// diamond.
			this._diamondBtnObj = transform.Find("RightPanel/WeaponPanel/UnlockButton/Diamond").gameObject;
			this._freeBtnObj = transform.Find("RightPanel/WeaponPanel/UnlockButton/freeTip").gameObject;
		}

		private void Start()
		{
			UpdateBindAssets();
			// The outline stays hidden until a cell first attaches it, and its original size is
			// saved right after.
			_outlineTrans.gameObject.SetActive(false);
			this._outlineSizeDelta = this._outlineTrans.sizeDelta;
			// OnAdsPlayed listens under Locks.ThreadLocks.FirstLock and expects the poster to send
			// a cell and an index.
			NotificationCenter.AddObserver(Locks.ThreadLocks.FirstLock, new NotificationCenter.ParamsHandler(OnAdsPlayed));
			this._weaponTitleText = transform.Find("LeftPanel/Title").gameObject;
			this._combinationTitleText = transform.Find("LeftPanel/Title2").gameObject;
			this._componentTitleText = transform.Find("LeftPanel/Title3").gameObject;
			this._makeBtnObj = transform.Find("RightPanel/WeaponPanel/ForeButton").gameObject;
			this._unlockBtnObj = transform.Find("RightPanel/WeaponPanel/UnlockButton").gameObject;
			this._partPanel = transform.Find("RightPanel/WeaponPanel/part").gameObject;
			this._partIcon = this._partPanel.transform.Find("icon").GetComponent<Image>();
			this._barIcon = this._partPanel.transform.Find("bar").GetComponent<Image>();
			this._countValueText = this._partPanel.transform.Find("Count").GetComponent<TextMeshProUGUI>();

			this._scrollRect.OnInstantiateCell += OnInstantiateCell;
			// This must follow the Find calls above, because it selects cell 0 and the panel
			// methods it reaches use those objects. The initial -1 in _selectPanel makes the
			// change check pass.
			this.UpdateState(0);
			this._makeBtn = this._makeBtnObj.GetComponent<Button>();
			// The make button is enabled only while PlayerData reports a pending smithy build.
			// Each Make callback turns it off again after a build.
			this._makeBtn.interactable = ModuleLocator.Get<PlayerData>().IsSmithyBuildPending;

			// Both currency events go to the same handler. It re-reads both values from
			// PlayerData, so the int it receives is not used.
			EventBus.Register<int>("GoldUpdate", new MessageHandler<int>(this.OnGoldUpdate));
			EventBus.Register<int>("DiamondUpdate", new MessageHandler<int>(this.OnGoldUpdate));
		}

		private void OnGoldUpdate(int value)
		{
			UpdateBindAssets();
		}

		protected override void OnDestroy()
		{
			// Detaches each handler added in Start and clears the shared tab before the base
			// teardown.
			NotificationCenter.RemoveObserver(Locks.ThreadLocks.FirstLock, new NotificationCenter.ParamsHandler(OnAdsPlayed));
			this._scrollRect.OnInstantiateCell -= OnInstantiateCell;
			_selectPanel = -1;
			EventBus.Unregister<int>("GoldUpdate", new MessageHandler<int>(this.OnGoldUpdate));
			EventBus.Unregister<int>("DiamondUpdate", new MessageHandler<int>(this.OnGoldUpdate));
			base.OnDestroy();
		}

		/// <summary>
		/// Accepts only a two-element payload. Element 0 must be a ForgeCellIndexCallback and
		/// element 1 a boxed int, or the casts throw. A null payload or any other length is
		/// ignored.
		/// </summary>
		void OnAdsPlayed(object[] args)
		{
			if (args == null || args.Length != 2)
				return;
			OnSelected((ForgeCellIndexCallback)args[0], (int)args[1]);
		}

		/// <summary>
		/// These lists hold the ids built during this window, one list per tab (weapon, ornament,
		/// component). CloseWindow posts each list that is not empty. Nothing clears them while the
		/// window lives.
		/// </summary>
		private List<int> _itemList = new List<int>();
		private List<int> _accessoriesList = new List<int>();
		private List<int> _componentList = new List<int>();
		/// <summary>
		/// Position of the chosen cell in the current tab's pool, or -1 when nothing is chosen.
		/// Unlock and Make do nothing at -1, and UpdateState resets it to -1 on a tab change.
		/// </summary>
		private int _selectedIndex = -1;

		void OnSelected(ForgeCellIndexCallback cell, int index)
		{
			this._selectedIndex = index;
			_outlineTrans.sizeDelta = this._outlineSizeDelta;
			cell.AttachOutline(_outlineTrans);

			// The cell index doubles as the position in the tab's pool. With _selectPanel at -1 no
			// case matches, so the outline moves but no panel is drawn.
			switch (_selectPanel) {
				case 0:
					AbilityUnlockEntry weaponEntry = Singleton<NpcChoicePool>.Instance.GetEntryAt (index);
					OnWeaponPanel (index, weaponEntry.Id, weaponEntry.State);
					break;
				case 1:
					AbilityUnlockEntry ornamentEntry = Singleton<OrnamentCollection>.Instance.GetEntryByIndex (index);
					OnOrnamentPanel (index, ornamentEntry.Id, ornamentEntry.State);
					break;
				case 2:
					AbilityUnlockEntry componentEntry = Singleton<RandomItemAbilityPool>.Instance.GetEntryAt (index);
					OnComponentPanel (index, componentEntry.Id, componentEntry.State);
					break;
			}
		}

		/// <summary>
		/// entryId receives the entry's Id and state its State; the ornament and component
		/// panels take the same arguments.
		/// </summary>
		private void OnWeaponPanel(int cellIndex, int entryId, ForgeItemState state)
		{
			// The config is loaded even for Unknow entries because the icon texture is still
			// shown, blacked out by the material set below.
			WeaponData data = ConfigManager.Instance.GetWeaponData(entryId);
			if (state == ForgeItemState.Unknow) {
				WeaponAttack = "?";
				AttackSpeed = "?";
				Ammo = "?";
				Accuracy = "?";
				WeaponName = "??";
			} else {
				// Damage is passed through WeaponItem.GetLevelValue and truncated to an int.
				// AttackSpeed is the inverse of the interval, so an interval of 0.25 shows "4".
				WeaponAttack = ((int)Item.WeaponItem.GetLevelValue(data.Damage, 0, 1f)).ToString ();
				AttackSpeed = (1 / data.AttackInterval).ToString ();
				// Only guns show ammo and drift angle, read from the first element of the ammo
				// array of the GunData. Every other weapon kind shows "-".
				if ((Item.WeaponKind)data.WeaponType == Item.WeaponKind.Gun) {
					GunData gunData = data as GunData;
					Ammo = gunData.Ammo [0].ToString ();
					Accuracy = gunData.DriftAngle.ToString ();
				} else {
					Ammo = "-";
					Accuracy = "-";
				}
				WeaponName = data.Name;
			}
			this.WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(data.Texture);
			this._weaponPanelObj.SetActive (true);
			this.propertyPanel.SetActive (true);
			_weaponIconResize.Resize ();
			// These are the defaults before the switch: the diamond price is shown and the free
			// tip hidden. Only the Open case for entry 10136 reverses them.
			_diamondBtnObj.SetActive(true);
			_freeBtnObj.SetActive(false);
			switch (state) {
			case ForgeItemState.Unlock:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				this.PriceGold = 0;
				this._unlockBtnObj.SetActive (false);
				this._makeBtnObj.SetActive (true);
				this._partPanel.SetActive (true);
				this._partIcon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon/weapon");
				JsonData weaponPartTable = ConfigManager.Instance.UpgradeData ["weapon_part"];
				// Quality starts at 1 and the tables start at 0, so quality 3 reads element 2 of
				// weapon_part and later of weapon_gold.
				int index = data.Quality - 1;
				int weaponPartCount = (int)weaponPartTable [index];
				int had = ModuleLocator.Get<PlayerData>().WeaponParts;
				// Fill is parts held over parts needed. For example, 3 of 5 gives 0.6, while 7 of
				// 5 gives 1.4, which is clamped to 1 even though the text still reads "7/5".
				float barFillAmount = (float)had / (float)weaponPartCount;
				if (barFillAmount > 1f) {
					barFillAmount = 1f;
				}

				this._barIcon.fillAmount = barFillAmount;
				this._countValueText.text = had + "/" + weaponPartCount;
				
				JsonData weaponGoldTable = ConfigManager.Instance.UpgradeData ["weapon_gold"];
				this.PriceGold = (int)weaponGoldTable [index];
				break;
			case ForgeItemState.Open:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				// The diamond price is cleared first and then read from weapon_diamond at the same
				// quality index as the other tables.
				this.PriceDiamond = 0;
				this._unlockBtnObj.SetActive (true);
				this._makeBtnObj.SetActive (false);
				this._partPanel.SetActive (false);
				int diamondIndex = data.Quality - 1;
				JsonData weaponDiamondTable = ConfigManager.Instance.UpgradeData ["weapon_diamond"];
				this.PriceDiamond = (int)weaponDiamondTable [diamondIndex];
				// Entry 10136 is shown as free: its price becomes 0, the diamond is hidden and the
				// free tip is shown. UnlockWeapon also charges 0 for this id.
				if (entryId == 10136) {
					this.PriceDiamond = 0;
					_diamondBtnObj.SetActive (false);
					_freeBtnObj.SetActive (true);
				}
				break;
			case ForgeItemState.Unknow:
				// Unknown entries are drawn with the black-image material and a black tint, and
				// both action buttons and the parts bar are hidden.
				this.IconMaterial = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				this.IconColor = Color.black;
				this._unlockBtnObj.SetActive (false);
				this._makeBtnObj.SetActive (false);
				this._partPanel.SetActive (false);
				break;
			}
			// The weapon panel shows the stat block and hides the description text. The other two
			// panels do the reverse.
			this.desText.gameObject.SetActive (false);
		}

		private void OnOrnamentPanel(int cellIndex, int entryId, ForgeItemState state)
		{
			// Ornaments use flat costs from the "other_made" table instead of quality-indexed
			// ones, and they show a description in place of stats.
			OrnamentData data = ConfigManager.Instance.GetOrnamentData(entryId);
			this.WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(data.Texture);
			this._weaponPanelObj.SetActive (true);
			this.propertyPanel.SetActive (false);
			_weaponIconResize.Resize ();
			switch (state)
			{
			case ForgeItemState.Unlock:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				this.PriceGold = 0;
				this._unlockBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(true);
				this._partPanel.SetActive(true);
				this._partIcon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon/ornament");
				JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
				int ornamentPartCount = (int)madeCosts ["ornament_part"];
				int had = ModuleLocator.Get<PlayerData>().OrnamentParts;
				float barFillAmount = (float)had / (float)ornamentPartCount;
				if (barFillAmount > 1f) {
					barFillAmount = 1f;
				}
				this._barIcon.fillAmount = barFillAmount;
				this._countValueText.text = had + "/" + ornamentPartCount;

				this.PriceGold = (int)madeCosts ["ornament_gold"];
				// The description key is the first ability name followed by "_description", so the
				// ornament config must list at least one ability.
				this.desText.text = LocalizationManager.Translate(data.Abilities[0] + "_description");
				this.WeaponName = data.Name;
				break;
			case ForgeItemState.Open:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				this.PriceDiamond = 0;
				this._unlockBtnObj.SetActive(true);
				_diamondBtnObj.SetActive(true);
				_freeBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(false);
				this._partPanel.SetActive(false);
				JsonData unlockCosts = ConfigManager.Instance.UpgradeData["other_made"];
				this.PriceDiamond = (int)unlockCosts ["ornament_unlock"];
				this.desText.text = LocalizationManager.Translate(data.Abilities[0] + "_description");
				this.WeaponName = data.Name;
				break;
			case ForgeItemState.Unknow:
				this.IconMaterial = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				this.IconColor = Color.black;
				this._unlockBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(false);
				this._partPanel.SetActive(false);
				// Unknown ornaments hide their name and description behind "??" placeholders, as
				// unknown weapons do.
				this.desText.text = "??";
				this.WeaponName = "??";
				break;
			}
			this.desText.gameObject.SetActive(true);
			propertyPanel.SetActive (false);
		}
		private void OnComponentPanel(int cellIndex, int entryId, ForgeItemState state)
		{
			// The component config is a KeyValue. Its Key supplies both the name and the
			// description translation keys, and its "AbilityTexture" value gives the icon asset
			// path.
			KeyValue data = ConfigManager.Instance.GetRandomItemAbilityById(entryId);
			this.WeaponIcon = AssetBundleManager.LoadAsset<Sprite>(data["AbilityTexture"].Value);
			this._weaponPanelObj.SetActive (true);
			this.propertyPanel.SetActive (false);
			_weaponIconResize.Resize ();
			switch (state)
			{
			case ForgeItemState.Unlock:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				this.PriceGold = 0;
				this._unlockBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(true);
				this._partPanel.SetActive(true);
				this._partIcon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon/component");
				JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
				// The part and gold costs are flat values from "other_made" under the component
				// keys, and the parts bar is filled the same way as for weapons.
				int componentPartCount = (int)madeCosts ["component_part"];
				int had = ModuleLocator.Get<PlayerData>().ComponentParts;
				float barFillAmount = (float)had / (float)componentPartCount;
				if (barFillAmount > 1f) {
					barFillAmount = 1f;
				}
				this._barIcon.fillAmount = barFillAmount;
				this._countValueText.text = had + "/" + componentPartCount;
				this.PriceGold = (int)madeCosts ["component_gold"];
				this.desText.text = LocalizationManager.Translate(data.Key + "_description");
				this.WeaponName = LocalizationManager.Translate(data.Key);
				break;
			case ForgeItemState.Open:
				this.IconMaterial = null;
				this.IconColor = Color.white;
				this.PriceDiamond = 0;
				this._unlockBtnObj.SetActive(true);
				_diamondBtnObj.SetActive(true);
				_freeBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(false);
				this._partPanel.SetActive(false);
				JsonData unlockCosts = ConfigManager.Instance.UpgradeData["other_made"];
				this.PriceDiamond = (int)unlockCosts ["component_unlock"];
				this.desText.text = LocalizationManager.Translate(data.Key + "_description");
				this.WeaponName = LocalizationManager.Translate(data.Key);
				break;
			case ForgeItemState.Unknow:
				this.IconMaterial = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				this.IconColor = Color.black;
				this._unlockBtnObj.SetActive(false);
				this._makeBtnObj.SetActive(false);
				this._partPanel.SetActive(false);
				this.desText.text = "??";
				this.WeaponName = "??";
				break;
			}
			this.desText.gameObject.SetActive(true);
			propertyPanel.SetActive (false);
		}
			
		private void OnInstantiateCell(RectTransform cellTransform)
		{
			// Runs for each cell the scroll rect instantiates, including the cells made by
			// RefillCells.
			ForgeCellIndexCallback cell = cellTransform.GetComponent<ForgeCellIndexCallback>();

			// When the new cell carries the selected index, OnSelected re-attaches the outline and
			// redraws the panel. Otherwise any "Outline" child is hidden so the cell shows no
			// selection.
			if (cell.CellIndex == this._selectedIndex)
			{
				Debug.Log("Selected index " + this._selectedIndex);
				this.OnSelected(cell, this._selectedIndex);
			}
			else
			{
				Transform outline = cellTransform.Find("Outline");
				if (outline != null)
				{
					outline.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Called by the unlock button. It dispatches to the unlock method for the active tab and
		/// does nothing when no cell is selected or no tab is active.
		/// </summary>
		public void UnlockCurrentSelectedWeapon()
		{
			if (this._selectedIndex == -1)
			{
				return;
			}
			switch (_selectPanel) {
			case 0:
				UnlockWeapon ();
				break;
			case 1:
				UnlockOrnament ();
				break;
			case 2:
				UnlockComponent ();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Acts only on Open entries. It checks diamonds first and then whether WeaponCardIds holds
		/// the entry id, so a player short on both sees only the diamond toast.
		/// </summary>
		private void UnlockWeapon()
		{
			AbilityUnlockEntry entry = Singleton<NpcChoicePool>.Instance.GetEntryAt (this._selectedIndex);
			WeaponData weaponData = ConfigManager.Instance.GetWeaponData (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Open)
			{
				int index = weaponData.Quality - 1;
				int diamondCost = (int)ConfigManager.Instance.UpgradeData ["weapon_diamond"][index];
				if(entry.Id == 10136)
				{
					diamondCost = 0;
				}
				if (playerInventory.Diamond < diamondCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_diamond"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (!playerInventory.WeaponCardIds.Contains (entry.Id))
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_scroll"), transform.parent).CloseOnTouch = true;
					return;
				}
				// A recycled effect is parented next to the weapon icon at the icon's position.
				// Its EventEvent turns the icon tint back to white.
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				// The first argument is 0 for weapons; ornaments pass 2 and components pass 1,
				// both here and in BuildSmithyItem. Once the unlock succeeds, the entry is marked
				// unlocked in its pool, the list is refilled from the top and cell 0 is selected,
				// so the selection moves to the first entry rather than staying on the unlocked
				// one.
				playerInventory.UnlockSmithyItem (0, entry.Id, delegate {
					Singleton<NpcChoicePool>.Instance.UnlockAbility (entry.Id);
					this._scrollRect.RefillCells (0);
					ForgeCellIndexCallback cell = _scrollRect.GetCellByIndex(0).GetComponent<ForgeCellIndexCallback>();
					this.OnSelected (cell, 0);
					BasementController.Instance.UpdateForgePropNotification ();
				});
			}
		}

		/// <summary>
		/// Follows the same flow as UnlockWeapon, but takes the flat "ornament_unlock" diamond cost
		/// and checks OrnamentCardIds.
		/// </summary>
		private void UnlockOrnament()
		{
			AbilityUnlockEntry entry = Singleton<OrnamentCollection>.Instance.GetEntryByIndex (this._selectedIndex);
			JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
			OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Open)
			{
				int diamondCost = (int)madeCosts ["ornament_unlock"];
				if (playerInventory.Diamond < diamondCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_diamond"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (!playerInventory.OrnamentCardIds.Contains (entry.Id))
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_scroll"), transform.parent).CloseOnTouch = true;
					return;
				}
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				playerInventory.UnlockSmithyItem (2, entry.Id, delegate {
					Singleton<OrnamentCollection>.Instance.UnlockOpenOrnament (entry.Id);
					this._scrollRect.RefillCells (0);
					ForgeCellIndexCallback cell = _scrollRect.GetCellByIndex(0).GetComponent<ForgeCellIndexCallback>();
					this.OnSelected (cell, 0);
					BasementController.Instance.UpdateForgePropNotification ();
				});
			}
		}

		/// <summary>
		/// Follows the same flow as UnlockWeapon, but takes the flat "component_unlock" diamond
		/// cost and checks ComponentCardIds.
		/// </summary>
		private void UnlockComponent()
		{
			AbilityUnlockEntry entry = Singleton<RandomItemAbilityPool>.Instance.GetEntryAt (this._selectedIndex);
			KeyValue abilityConfig = ConfigManager.Instance.GetRandomItemAbilityById (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Open)
			{
				JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
				int diamondCost = (int)madeCosts ["component_unlock"];
				if (playerInventory.Diamond < diamondCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_diamond"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (!playerInventory.ComponentCardIds.Contains (entry.Id))
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_scroll"), transform.parent).CloseOnTouch = true;
					return;
				}
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				playerInventory.UnlockSmithyItem (1, entry.Id, delegate {
					Singleton<RandomItemAbilityPool>.Instance.UnlockAbility (entry.Id);
					this._scrollRect.RefillCells (0);
					ForgeCellIndexCallback cell = _scrollRect.GetCellByIndex(0).GetComponent<ForgeCellIndexCallback>();
					this.OnSelected (cell, 0);
					BasementController.Instance.UpdateForgePropNotification ();
				});
			}
		}

		/// <summary>
		/// Called by the make button. It builds only while a smithy build is pending, which is the
		/// same flag that sets the button's interactable state in Start.
		/// </summary>
		public void MakeCurrentSelectedWeapon()
		{
			if (this._selectedIndex == -1)
			{
				return;
			}
			if (ModuleLocator.Get<PlayerData>().IsSmithyBuildPending) {
				switch (_selectPanel) {
				case 0:
					MakeWeapon ();
					break;
				case 1:
					MakeOrnament ();
					break;
				case 2:
					MakeComponent ();
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Acts only on Unlock entries. The gold and part costs come from the quality-indexed
		/// tables, and gold is checked before parts.
		/// </summary>
		private void MakeWeapon()
		{
			AbilityUnlockEntry entry = Singleton<NpcChoicePool>.Instance.GetEntryAt (this._selectedIndex);
			WeaponData weaponData = ConfigManager.Instance.GetWeaponData (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Unlock)
			{
				int index = weaponData.Quality - 1;
				int goldCost = (int)ConfigManager.Instance.UpgradeData ["weapon_gold"][index];
				int partCost = (int)ConfigManager.Instance.UpgradeData ["weapon_part"][index];
				if (playerInventory.Gold < goldCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_gold"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (playerInventory.WeaponParts < partCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_part"), transform.parent).CloseOnTouch = true;
					return;
				}
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				// When the effect finishes, the window closes. CloseWindow then posts the ids that
				// the build callback added to _itemList.
				uiSkeleton.Stopped += delegate {
					this.CloseWindow();
				};
				// Runs once the build completes. It refreshes the shown currency, redraws the
				// panel, records the id for CloseWindow and disables the make button, so one build
				// is made per pending build. entry.State is the state read before the build.
				playerInventory.BuildSmithyItem (0, entry.Id, delegate {
					this.UpdateBindAssets();
					this.OnWeaponPanel(this._selectedIndex, entry.Id, entry.State);
					this._itemList.Add(entry.Id);
					this._makeBtn.interactable = false;
				});
			}
		}

		/// <summary>
		/// Uses the flat "ornament_gold" and "ornament_part" costs and OrnamentParts, and otherwise
		/// follows the same flow as MakeWeapon.
		/// </summary>
		private void MakeOrnament()
		{
			AbilityUnlockEntry entry = Singleton<OrnamentCollection>.Instance.GetEntryByIndex (this._selectedIndex);
			ConfigManager.Instance.GetOrnamentData (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Unlock)
			{
				JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
				int goldCost = (int)madeCosts ["ornament_gold"];
				int partCost = (int)madeCosts ["ornament_part"];
				if (playerInventory.Gold < goldCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_gold"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (playerInventory.OrnamentParts < partCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_part"), transform.parent).CloseOnTouch = true;
					return;
				}
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				uiSkeleton.Stopped += delegate {
					this.CloseWindow();
				};
				// As in MakeWeapon, the callback refreshes the currencies, redraws the panel,
				// records the id in _accessoriesList and disables the make button.
				playerInventory.BuildSmithyItem (2, entry.Id, delegate {
					this.UpdateBindAssets();
					this.OnOrnamentPanel(this._selectedIndex, entry.Id, entry.State);
					this._accessoriesList.Add(entry.Id);
					this._makeBtn.interactable = false;
				});
			}
		}

		/// <summary>
		/// Uses the flat "component_gold" and "component_part" costs and ComponentParts, and
		/// otherwise follows the same flow as MakeWeapon.
		/// </summary>
		private void MakeComponent()
		{
			AbilityUnlockEntry entry = Singleton<RandomItemAbilityPool>.Instance.GetEntryAt (this._selectedIndex);
			KeyValue basementAbility = ConfigManager.Instance.GetRandomItemAbilityById (entry.Id);
			PlayerData playerInventory = ModuleLocator.Get<PlayerData>();
			if (entry.State == ForgeItemState.Unlock)
			{
				JsonData madeCosts = ConfigManager.Instance.UpgradeData["other_made"];
				int goldCost = (int)madeCosts ["component_gold"];
				int partCost = (int)madeCosts ["component_part"];
				if (playerInventory.Gold < goldCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_gold"), transform.parent).CloseOnTouch = true;
					return;
				}
				if (playerInventory.ComponentParts < partCost)
				{
					Toast.Create (LocalizationManager.Translate ("tips_insufficient_part"), transform.parent).CloseOnTouch = true;
					return;
				}
				GameObject ui = AssetBundleManager.GetRecycledGameObject ("ui/ForgeEffect", true);
				ui.transform.SetParent (this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.parent, false);
				ui.transform.localPosition = this._weaponPanelObj.GetComponent<ForgeRightPanel> ().WeaponIcon.transform.localPosition;
				UISkeletonEffect uiSkeleton = ui.GetComponent<UISkeletonEffect>();
				uiSkeleton.EventEvent += delegate {
					this.IconColor = Color.white;
				};
				uiSkeleton.Stopped += delegate {
					this.CloseWindow();
				};
				playerInventory.BuildSmithyItem (1, entry.Id, delegate {
					this.UpdateBindAssets();
					this.OnComponentPanel(this._selectedIndex, entry.Id, entry.State);
					this._componentList.Add(entry.Id);
					this._makeBtn.interactable = false;
				});
			}
		}

		/// <summary>
		/// Copies the player's diamonds and gold into the bound fields. Their setters skip
		/// unchanged values, so repeated calls raise nothing.
		/// </summary>
		void UpdateBindAssets()
		{
			PlayerData inventory = ModuleLocator.Get<PlayerData>();
			this.Diamond = inventory.Diamond;
			this.Gold = inventory.Gold;
		}

		/// <summary>
		/// After the base close, each list that is not empty is posted under its own key: _itemList
		/// under SecondLock, _componentList under ThirdLock and _accessoriesList under FourthLock.
		/// Each payload is a one-element array holding the list itself.
		/// </summary>
		public override void CloseWindow()
		{
			base.CloseWindow();
			if (this._itemList.Count > 0)
			{
				NotificationCenter.PostNotification (Locks.ThreadLocks.SecondLock, new object[] {
					this._itemList
				});
			}
			if (this._componentList.Count > 0)
			{
				NotificationCenter.PostNotification (Locks.ThreadLocks.ThirdLock, new object[] {
					this._componentList
				});
			}
			if (this._accessoriesList.Count > 0)
			{
				NotificationCenter.PostNotification (Locks.ThreadLocks.FourthLock, new object[] {
					this._accessoriesList
				});
			}
		}
		private void UpdateState(int panel)
		{
			// Picking the tab that is already active does nothing, which keeps the current
			// selection and scroll position.
			if (_selectPanel != panel) {
				_selectPanel = panel;
				this._selectedIndex = -1;//reset selected
				int totalCount = 0;
				switch (_selectPanel) {
				case 0:
					totalCount = Singleton<NpcChoicePool>.Instance.TotalCount;
					InfoText = LocalizationManager.Translate ("tips_help_random_weapon");
					break;
				case 1:
					totalCount = Singleton<OrnamentCollection>.Instance.TotalCount;
					InfoText = LocalizationManager.Translate ("tips_help_random_weapon");
					break;
				case 2:
					totalCount = Singleton<RandomItemAbilityPool>.Instance.TotalCount;
					InfoText = LocalizationManager.Translate ("tips_help_random_weapon");
					break;
				default:
					break;
				}
				// The pool's TotalCount sets how many cells the scroll rect can show, and
				// refilling from index 0 rebuilds the visible cells.
				this._scrollRect.totalCount = totalCount;
				this._scrollRect.RefillCells(0);

				UnlockedWeaponCount = "";
				//need after RefillCells
				ForgeCellIndexCallback cell = _scrollRect.GetCellByIndex(0).GetComponent<ForgeCellIndexCallback>();
				this.OnSelected (cell, 0);
			}
		}
		/// <summary>
		/// UI calling
		/// </summary>
		public void OnWeaponToggle(bool value)
		{
			// The tab's title follows the toggle. When the toggle turns on, it switches to tab 0
			// and hides the other two titles; turning it off only hides this title.
			this._weaponTitleText.SetActive (value);
			if (value) {
				this.UpdateState(0);
				this._combinationTitleText.SetActive (false);
				this._componentTitleText.SetActive (false);
			}
		}
		/// <summary>
		/// UI calling
		/// </summary>
		public void OnOrnamentToggle(bool value)
		{
			// Works like OnWeaponToggle for the ornament tab, which is tab 1.
			this._combinationTitleText.SetActive (value);
			if (value) {
				this.UpdateState(1);
				this._weaponTitleText.SetActive (false);
				this._componentTitleText.SetActive (false);
			}
		}
		/// <summary>
		/// UI calling
		/// </summary>
		public void OnComponentToggle(bool value)
		{
			// Works like OnWeaponToggle for the component tab, which is tab 2.
			this._componentTitleText.SetActive (value);
			if (value) {
				this.UpdateState(2);
				this._weaponTitleText.SetActive (false);
				this._combinationTitleText.SetActive (false);
			}
		}

	}
}

/*
 * Runs a scene object the hero can walk up to and use to swap an ability onto a weapon, paying
 * gold for it. Awake finds the optional "Master" and "Robot" Spine animations, hooks the Pickable
 * events and picks a random unlocked ability if none is set. Entering range plays idle animations,
 * and leaving range closes any open window. Picking up counts the hero's eligible weapons, then
 * either opens or reuses the RepleceWeaponAbility window or shows a refusal message. When the
 * window reports a replacement, gold is charged and _isInitialState becomes false; after that,
 * each pickup only shows a message.
 */
using Rebellion;
using UnityEngine;
using Spine.Unity;

using Utils;

namespace Rebellion
{
public class RepleceAbilityTable : MonoBehaviour
{	
	/// <summary>
	/// Ability key offered by this table; left empty, Awake fills it from RandomItemAbilityPool.
	/// </summary>
	public string _ability;

	SkeletonAnimation _linxinAnimation;
	SkeletonAnimation _robotAnimation;


    Pickable _pickable;
	RepleceAbilityUI _repleceUI;

	/// <summary>
	/// Stays true until a replacement is paid for; afterwards pickup shows only a message and the
	/// robot idles with "idle3".
	/// </summary>
	bool _isInitialState = true;

	void Awake()
	{	
		// Both children are optional; a missing one leaves its field null and its animation calls
		// are skipped.
		var linxin = this.transform.Find("Master");
		if (linxin) {
			_linxinAnimation = linxin.GetComponent<SkeletonAnimation>(); 
		}
		var robot = this.transform.Find("Robot");
		if (robot) {
			_robotAnimation = robot.GetComponent<SkeletonAnimation>();
		}

        // A Pickable on the same object is required, since the subscriptions below go through it.
        _pickable = GetComponent<Pickable>();
		_pickable.OutlineEvent += EnableOutLine;
		_pickable.PickedUpEvent += OnPickUp;
		_pickable.EnterRangeEvent += PopDialog;
		_pickable.ExitRangeEvent += PackUpDialog;

		if(string.IsNullOrEmpty(_ability)){
			_ability = Singleton<RandomItemAbilityPool>.Instance.RandomUnlockedAbilityKey();
		}

		_isInitialState = true;
    }

	void PopDialog(UnitController controller)
	{	
		if (_linxinAnimation){
			// Master loops "idle2", and "idle1" is queued to follow on the same track.
			_linxinAnimation.state.SetAnimation(0, "idle2", true);
			_linxinAnimation.state.AddAnimation(0, "idle1", true, 0);
		}
		if (_robotAnimation) {
			_robotAnimation.state.SetAnimation(0, "idle2", false);
			// After a paid replacement the robot settles into "idle3" instead of "idle".
			if (_isInitialState) {
				_robotAnimation.state.AddAnimation(0, "idle", true, 0);
			} else {
				_robotAnimation.state.AddAnimation(0, "idle3", true, 0);
			}
		}
	}

	public void PopDialog(string text, Vector2 position)
	{
		Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, position, 0.5f);
	}

	void RepleceDeal(UnitController controller)
	{
		_isInitialState = false;
		if (_robotAnimation) {
			_robotAnimation.state.SetAnimation(0, "idle3", true);
		}
		// Requires a GoldCmp on the controller; the charge uses the same Price() shown by
		// UpdatePrice.
		var goldCmp = controller.GetComponent<GoldCmp>();
		goldCmp.ConsumeGold(Price());
	}

	static int Price()
	{
		// Price is the white-quality item price for the current chapter and region, and it is
		// recomputed on every call.
		var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
		return ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, MapSystem.Instance2.ChapterIndex);
	}

	void OnDialogClosed(WindowId windowId)
	{	
		// After a replacement, closing the window shows the done message 2 units above the table.
		if (!_isInitialState) {
			PopDialog(LocalizationManager.Translate("repleced_ability_dialog"), transform.position + 2 * Vector3.up);
		}
	}

	/// <summary>
	/// Counts equipped weapon 0 and backpack weapon 0, the backpack one only if its quality is not
	/// white; EmptyPosition gets the first counted slot. Examples: both counted give 2 and 0; only
	/// the backpack one gives 1 and 1; none gives 0 and -1.
	/// </summary>
	void GetItemSlotNumber(out int ItemNum, out int EmptyPosition)
	{	
		ItemNum = 0;
		EmptyPosition = -1;
		var heroWeapon = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
		var slot1Weapon = heroWeapon.GetWeapon(0);
		if (slot1Weapon != null) {
			ItemNum ++;
			EmptyPosition = 0;
		}
		var slot2Weapon = heroWeapon.GetBackpackWeapon(0);
		if (slot2Weapon != null && slot2Weapon.Quality != ItemQuality.white) {
			ItemNum ++;
			if (EmptyPosition == -1) {
				EmptyPosition = 1;
			}
		}
	}
	
	public void OnPickUp(UnitController controller)
	{
		if (!_isInitialState) {
			PopDialog(LocalizationManager.Translate("repleced_ability_dialog"), transform.position + 2 * Vector3.up);				
			return;
		}
		int ItemNum;
		int EmptyPosition;
		GetItemSlotNumber(out ItemNum, out EmptyPosition);
		if (ItemNum > 0) {
			// The window is opened and subscribed to once, then reused while the hero stays in
			// range; PackUpDialog clears the reference so the next pickup opens it again.
			if (_repleceUI == null) {
				var baseUI = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeaponAbility, GameUI.Instance.transform, 0.8f);
				_repleceUI = baseUI.GetComponent<RepleceAbilityUI>();

				_repleceUI.AbilityReplaced += RepleceDeal;
				_repleceUI.WindowClosedEvent += OnDialogClosed;

				// The window and its mask both move to ItemMessageUI2's sibling index, which sets
				// their draw order among siblings.
				var index = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).transform.GetSiblingIndex ();
				_repleceUI.transform.SetSiblingIndex(index);
				_repleceUI.Mask.transform.SetSiblingIndex (index);
			}

			// Ability, slot setup and price are refreshed on every pickup, including when the
			// window is reused.
			_repleceUI.PlaceAbility(_ability);
			_repleceUI.SettingUIByWeaponAbility(ItemNum, EmptyPosition);
			
			_repleceUI.Show(true);
			_repleceUI.UpdatePrice(Price());
		} else {
			// With no counted weapon, the hero only gets a message saying the replacement is not
			// possible.
			PopDialog(LocalizationManager.Translate("cant_replece_ability_dialog"), transform.position + 2 * Vector3.up);				
		}
	}

	/// <summary>
	/// 接触者离开接触区域触发
	/// </summary>
	/// <param name="controller">玩家控制器</param>
	void PackUpDialog(UnitController controller)
	{	
		// Unity's object check also treats a destroyed window as absent.
		if (_repleceUI) {
			_repleceUI.CloseWindow();
			_repleceUI = null;
		}
	}

	/// <summary>
	/// 场景物体接触者变化
	/// </summary>
	public void EnableOutLine(bool enableOutLine)
	{	
	}
}
}

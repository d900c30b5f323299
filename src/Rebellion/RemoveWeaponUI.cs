/*
 * Shows the hero's two weapon positions, lets the player pick one, and removes that weapon with a
 * short animation before the window closes. Which weapons fill the two slots depends on
 * IsTemporaryWeapon. When it is set, the slots show backpack weapons 0 and 1; otherwise they show
 * equipped weapon 0 and backpack weapon 0. OnRemove maps the selected slot back to that same
 * source. Slot reuse, selection and the one-shot RemoveCompleted event work as in the ornament
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Rebellion;
using Rebellion.AssetBundles;
using Rebellion.Item;
using Promises;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Utils;

namespace Rebellion
{	

public class RemoveWeaponUI : WindowBase
{	
	/// <summary>
	/// Holds the two weapon slots; index 0 shows slot1Weapon and index 1 shows slot2Weapon from
	/// SetOrnaments.
	/// </summary>
	System.Collections.Generic.List<GameObject> _ornamentSlots = new System.Collections.Generic.List<GameObject>();
	/// <summary>
	/// Hidden slots kept for reuse by AddSlot before it instantiates _proto.
	/// </summary>
	Stack<GameObject> _recylcedSlots = new Stack<GameObject>();

	[SerializeField] string MapSelectItemAppearLight;

	[SerializeField] string TarotParticleEffect;

	[SerializeField] string MapSelectItemPickupEffect;

	[SerializeField] GameObject _proto;
	[SerializeField] GameObject _selectBg;

	/// <summary>
	/// Weapon slot (0 or 1) that OnRemove and removeItemAnimation act on.
	/// </summary>
	int _selectIndex = 0;

	public int WeaponSlotCount => _ornamentSlots.Count;
	public event Action RemoveCompleted;
	
	void Awake()
	{	
		AssetBundleManager.GetRecycleBin(TarotParticleEffect);
	}

	public void Init()
	{
		var player = GameController.Instance.HeroEntity;
		SetOrnaments(player);
	}

	public void OnRemove()
	{
		var ornamentInfoUIPrev = _ornamentSlots[_selectIndex].GetComponentInChildren<OrnamentInfoUI>();
		var player = GameController.Instance.HeroEntity;
		var heroWeapon = player.GetSceneComponent<HeroWeaponCmp>();
		// Without a temporary weapon, slot 0 removes equipped weapon 0 and slot 1 removes backpack
		// weapon 0; with one, the slot index goes straight to RemoveBackpackWeapon.
		if (heroWeapon.IsTemporaryWeapon == false) {
			if (_selectIndex == 0){
				heroWeapon.RemoveWeapon(0);
			}
			if (_selectIndex == 1) {
				heroWeapon.RemoveBackpackWeapon(0);
			}
		} else {
			heroWeapon.RemoveBackpackWeapon(_selectIndex);
		}
		

		// Subscribers are cleared after the call, so each one hears about one removal at most.
		if (RemoveCompleted != null) {
			RemoveCompleted();
			RemoveCompleted = null;
		}

		// The window closes one second after the returned promise resolves.
		removeItemAnimation().Then (() => {
			closeAfterDelay();
		});
	}

	void closeAfterDelay()
	{	
		StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(1.0f, ()=>{
			CloseWindow();
		}));
	}
	
	void SetOrnaments(Unit2 player)
	{	
		// 清除
		Clear();

		var heroWeapon = player.GetSceneComponent<HeroWeaponCmp>();
		Rebellion.Item.WeaponItem slot1Weapon;
		Rebellion.Item.WeaponItem slot2Weapon;
		// This choice must match the mapping in OnRemove, or removing a slot would act on a
		// different weapon than the one shown.
		if (heroWeapon.IsTemporaryWeapon) {
			slot1Weapon = heroWeapon.GetBackpackWeapon(0);
			slot2Weapon = heroWeapon.GetBackpackWeapon(1);
		} else {
			slot1Weapon = heroWeapon.GetWeapon(0);
			slot2Weapon = heroWeapon.GetBackpackWeapon(0);
		}
		int hasWeaponCount = 0;
		if (slot1Weapon != null) {
			hasWeaponCount++;
		}
		if (slot2Weapon != null) {
			hasWeaponCount++;
		}
		
		// There are always two slots, one per weapon position. A missing weapon leaves its slot
		// empty.
		var addCount = 2 - WeaponSlotCount;

		if (addCount > 0)
		{
			for (int i = 0; i < addCount; i++)
			{
				AddSlot(player);
			}
		}
		else if (addCount < 0)
		{
			for (int i = 0; i < -addCount; i++)
			{
				RemoveSlot();
			}
		}
		
		// Weapons do not stack, so the shown count is 1 for a weapon and 0 for an empty position.
		SetWeapon(slot1Weapon, 0, slot1Weapon == null ? 0 : 1);
		SetWeapon(slot2Weapon, 1, slot2Weapon == null ? 0 : 1);

		// Slot 0 is selected after 0.1 s whether or not it holds a weapon.
		StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(0.1f, () => { SetSelected(0); }));
	}


	/// <summary>
	/// Resets the shown item on every slot without changing the slot count.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < _ornamentSlots.Count; i++) {
			RemoveWeapon(i);
		}
	}

	/// <summary>
	/// The player argument is unused; the slot comes from AddSlot() and is appended.
	/// </summary>
	public void AddSlot(Unit2 player)
	{
		var go = AddSlot();

		_ornamentSlots.Add(go);
	}

	/// <summary>
	/// Hides the last slot and pushes it for reuse; an empty list makes the index -1 and the
	/// indexer throws.
	/// </summary>
	public void RemoveSlot()
	{	
		var index = _ornamentSlots.Count - 1;
		var go = _ornamentSlots[index];
		go.SetActive(false);
		_recylcedSlots.Push(go);
		_ornamentSlots.RemoveAt(index);
	}

	/// <summary>
	/// ID must be 0 or 1 once SetOrnaments has sized the list to two.
	/// </summary>
	public void SetWeapon(Rebellion.Item.Item ItemCfg, int ID, int Num)
	{	
		var ornamentSlot = _ornamentSlots[ID];
		var ornamentInfoUI = ornamentSlot.GetComponentInChildren<OrnamentInfoUI>();
		ornamentInfoUI.Ornament = ItemCfg;
		ornamentInfoUI.Count = Num;
	}
	
	/// <summary>
	/// Only the display is cleared; the hero's weapons are not touched.
	/// </summary>
	public void RemoveWeapon(int index = 0)
	{	
		var ornamentSlot = _ornamentSlots[index];
		var ornamentInfoUI = ornamentSlot.GetComponentInChildren<OrnamentInfoUI>();
		ornamentInfoUI.Ornament = null;
	}

	/// <summary>
	/// Pops a hidden slot if one exists, else instantiates _proto under its parent, then activates
	/// it.
	/// </summary>
	GameObject AddSlot()
	{	
		GameObject go;
		if (_recylcedSlots.Count > 0)
		{
			go = _recylcedSlots.Pop();
		}
		else
		{
			go = GameObject.Instantiate(_proto) as GameObject;
			go.transform.SetParent(_proto.transform.parent, false);
		}
		go.SetActive(true);
		return go;
	}

	public void SetSelected(GameObject slot)
	{
		int i = _ornamentSlots.IndexOf(slot);
		SetSelected(i);
	}

	public void SetSelected(int idx)
	{
		// -1 from the GameObject overload or any index past the two slots hides the highlight and
		// resets the selection to 0.
		if (idx < 0 || idx >= WeaponSlotCount) {
			_selectBg.SetActive(false);
			_selectIndex = 0;
			return;
		}

		_selectIndex = idx;

		_selectBg.SetActive(true);
		_selectBg.transform.position = _ornamentSlots[idx].transform.position;
	}


	/// <summary>
	/// Shows the pickup effect and a floating copy of the selected slot's icon, then hides that
	/// slot's icon and the selection highlight.
	/// </summary>
	Promises.IPromise2 removeItemAnimation()
	{	
		var slot = _ornamentSlots[_selectIndex];
		var icon = slot.GetComponentInChildren<Image>();
		var lightAni = AssetBundleManager.GetRecycledGameObject(MapSelectItemPickupEffect, true);
		lightAni.transform.SetParent(this.transform.parent, false);
		lightAni.transform.position = slot.transform.position;
		var ornamentImage = new GameObject();
		var ornamentImageComponent = ornamentImage.AddComponent<Image>();
		ornamentImage.transform.SetParent(this.transform.parent, false);
		ComponentExtensions.GetOrAddComponent<RectTransform>(ornamentImage).sizeDelta = (icon.transform as RectTransform).sizeDelta;
		ornamentImageComponent.sprite = icon.sprite;
		ornamentImageComponent.preserveAspect = true;
		ornamentImageComponent.SetNativeSize();
		ornamentImage.transform.position = slot.transform.position;

		// The icon copy first pops to twice its size over 0.1 s; the move and fade below start
		// after a 0.2 s delay.
		ShortcutExtensions.DOScale(ornamentImage.transform, 2.0f, 0.1f);
		TweenSettingsExtensions.SetDelay(ShortcutExtensions.DOScale(ornamentImage.transform, 1.0f, 0.1f), 10.1f);
		TweenSettingsExtensions.SetDelay(ShortcutExtensions.DOMoveY(ornamentImage.transform, ornamentImage.transform.position.y + 136, 0.5f), 0.2f);
		TweenSettingsExtensions.SetDelay( ShortcutExtensions46.DOColor(ornamentImageComponent, 
			new Color(1,1,1,0), 0.5f), 0.2f);

		TrashMan.despawnAfterDelay(ornamentImage, 10.65f); 
		Singleton<SoundManager>.Instance.PlaySound(9026, false);
		// The icon is always hidden here, with no count check, since a slot holds at most one
		// weapon.
		icon.enabled = false;

		_selectBg.SetActive(false);

		return Promises.Promise.Resolved();
	}

	
}
}

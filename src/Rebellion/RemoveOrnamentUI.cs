/*
 * Shows the hero's ornaments as a row of slots, lets the player pick one, and removes it with a
 * short animation before the window closes. Init reads the hero from GameController and calls
 * SetOrnaments. SetOrnaments resizes the slot list to match the ornament array, fills each slot's
 * OrnamentInfoUI, and selects a slot after 0.1 s. Slots are reused from a stack of hidden ones
 * before new copies of _proto are made. OnRemove acts on _selectIndex: it removes that ornament
 * through the hero's HeroWeaponCmp, raises RemoveCompleted, plays the removal animation, then
 * closes the window one second later.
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

public class RemoveOrnamentUI : WindowBase
{	
	/// <summary>
	/// Active slots in display order; slot i shows ornament i from GetOrnaments, and _selectIndex
	/// indexes this list.
	/// </summary>
	System.Collections.Generic.List<GameObject> _ornamentSlots = new System.Collections.Generic.List<GameObject>();
	/// <summary>
	/// Slots hidden by RemoveOrnamentSlot wait here, and AddSlot pops from this stack before
	/// instantiating anything new.
	/// </summary>
	Stack<GameObject> _recylcedSlots = new Stack<GameObject>();

	[SerializeField] string MapSelectItemAppearLight;

	[SerializeField] string TarotParticleEffect;

	[SerializeField] string MapSelectItemPickupEffect;

	[SerializeField] GameObject _proto;
	[SerializeField] GameObject _selectBg;

	/// <summary>
	/// Slot that OnRemove and removeItemAnimation act on; SetSelected resets it to 0 when given an
	/// out-of-range index.
	/// </summary>
	int _selectIndex = 0;

	public int SlotCount => _ornamentSlots.Count;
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
		// If the selected slot is empty, the press does nothing: no removal, no event and no
		// animation.
		if (ornamentInfoUIPrev.Ornament == null)
			return;
		var player = GameController.Instance.HeroEntity;
		var heroWeapon = player.GetSceneComponent<HeroWeaponCmp>();
		heroWeapon.DestoryOrnament(_selectIndex);

		// Handlers are dropped after the first call, so each subscription is notified at most once
		// even if OnRemove runs again.
		if (RemoveCompleted != null) {
			RemoveCompleted();
			RemoveCompleted = null;
		}

		// The close timer is chained on the returned promise, and removeItemAnimation returns
		// Promise.Resolved() instead of waiting for its tweens.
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
		var ornaments = heroWeapon.GetOrnaments();
		// Example: 3 ornaments and 5 slots give -2, so the last two slots are hidden and stacked;
		// 4 ornaments and 1 slot give 3 added slots.
		var addCount = ornaments.Length - SlotCount;

		if (addCount > 0)
		{
			for (int i = 0; i < addCount; i++)
			{
				AddOrnamentSlot(player);
			}
		}
		else if (addCount < 0)
		{
			for (int i = 0; i < -addCount; i++)
			{
				RemoveOrnamentSlot();
			}
		}
		
		for (int i = 0; i < ornaments.Length; i++)
		{
			if (ornaments[i] != null)
			{
				// An occupied entry shows its first item, with the item count as the number; a
				// null entry shows an empty slot with count 0.
				SetOrnament(ornaments[i].Items[0], i, ornaments[i].Items.Count);
			}
			else
			{	
				SetOrnament(null, i, 0);
			}
		}

		// If the returned index is outside the slot list, SetSelected hides the highlight and
		// falls back to index 0.
		var selectPos = heroWeapon.GetFirstNotEmptyOrnamentSlot(false);
		StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(0.1f, () => { SetSelected(selectPos); }));
	}


	public void Clear()
	{
		for (int i = 0; i < _ornamentSlots.Count; i++) {
			RemoveOrnament(i);
		}
	}

	/// <summary>
	/// The player argument is not used; the reused or new slot is appended at the end.
	/// </summary>
	public void AddOrnamentSlot(Unit2 player)
	{
		var go = AddSlot();

		_ornamentSlots.Add(go);
	}

	/// <summary>
	/// Hides the last slot and stacks it for reuse; with no slots the index is -1 and the list
	/// indexer throws.
	/// </summary>
	public void RemoveOrnamentSlot()
	{	
		var index = _ornamentSlots.Count - 1;
		var go = _ornamentSlots[index];
		go.SetActive(false);
		_recylcedSlots.Push(go);
		_ornamentSlots.RemoveAt(index);
	}

	/// <summary>
	/// ID is a slot index and must be below SlotCount.
	/// </summary>
	public void SetOrnament(Rebellion.Item.Item ItemCfg, int ID, int Num)
	{	
		var ornamentSlot = _ornamentSlots[ID];
		var ornamentInfoUI = ornamentSlot.GetComponentInChildren<OrnamentInfoUI>();
		ornamentInfoUI.Ornament = ItemCfg;
		ornamentInfoUI.Count = Num;
	}
	
	/// <summary>
	/// Only the ornament reference is cleared; Count keeps its old value.
	/// </summary>
	public void RemoveOrnament(int index = 0)
	{	
		var ornamentSlot = _ornamentSlots[index];
		var ornamentInfoUI = ornamentSlot.GetComponentInChildren<OrnamentInfoUI>();
		ornamentInfoUI.Ornament = null;
	}

	/// <summary>
	/// Recycled slots come back as they were left; new copies are parented under _proto's parent
	/// with worldPositionStays false.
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

	/// <summary>
	/// IndexOf gives -1 for an object not in the list, which the int overload treats as no
	/// selection.
	/// </summary>
	public void SetSelected(GameObject slot)
	{
		int i = _ornamentSlots.IndexOf(slot);
		SetSelected(i);
	}

	public void SetSelected(int idx)
	{
		if (idx < 0 || idx >= SlotCount) {
			_selectBg.SetActive(false);
			_selectIndex = 0;
			return;
		}

		_selectIndex = idx;

		_selectBg.SetActive(true);
		_selectBg.transform.position = _ornamentSlots[idx].transform.position;
	}


	/// <summary>
	/// Plays removal feedback at the selected slot and updates that slot's display; the ornament
	/// data itself was already changed in OnRemove.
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

		// Timeline: scale to 2 over 0-0.1 s, back to 1 over 0.1-0.2 s, then rise 136 units and
		// fade alpha to 0 over 0.2-0.7 s.
		ShortcutExtensions.DOScale(ornamentImage.transform, 2.0f, 0.1f);
		TweenSettingsExtensions.SetDelay(ShortcutExtensions.DOScale(ornamentImage.transform, 1.0f, 0.1f), 0.1f);
		TweenSettingsExtensions.SetDelay(ShortcutExtensions.DOMoveY(ornamentImage.transform, ornamentImage.transform.position.y + 136, 0.5f), 0.2f);
		TweenSettingsExtensions.SetDelay( ShortcutExtensions46.DOColor(ornamentImageComponent, 
			new Color(1,1,1,0), 0.5f), 0.2f);

		TrashMan.despawnAfterDelay(ornamentImage, 0.65f); 
		Singleton<SoundManager>.Instance.PlaySound(9026, false);
		var count_info = slot.GetComponentInChildren<OrnamentInfoUI>();
		// Stacked ornaments lose one from the shown count (3 becomes 2) and keep their icon; a
		// count of 1 or less hides the icon.
		if (count_info.Count > 1)
		{
			count_info.Count = count_info.Count - 1;
		}
		else
		{
			icon.enabled = false;
		}

		_selectBg.SetActive(false);

		return Promises.Promise.Resolved();
	}

	
}
}

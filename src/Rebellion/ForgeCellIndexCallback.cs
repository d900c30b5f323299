/*
 * Fills one forge grid cell from its index. ForgeWindow._selectPanel decides whether the entry
 * comes from the weapon, ornament or random-item pool. Each kind loads its icon sprite from config
 * and styles the cell by unlock state, showing only its own background among bg1, bg2 and bg3.
 * Selecting the cell posts a notification with the cell and its index, and AttachOutline moves an
 * outline onto the cell.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public sealed class ForgeCellIndexCallback : MonoBehaviour
{
	int _orderIndex;
	public int CellIndex
	{
		get { return _orderIndex; }
	}
	[SerializeField] private Image _icon;
	[SerializeField] private WeaponImageResize _iconResize;
	[SerializeField] private GameObject bg1;
	public GameObject bg2;
	public GameObject bg3;
	[SerializeField] private GameObject _notificationObj;

	/// <summary>
	/// The index is stored first because each Set method reads _orderIndex. A _selectPanel value
	/// other than 0, 1 or 2 leaves the visuals as they were.
	/// </summary>
	void ScrollCellIndex(int idx)
	{
		_orderIndex = idx;
		switch (ForgeWindow._selectPanel)
		{
			case 0:
				SetWeapon();
				break;
			case 1:
				SetOrnament();
				break;
			case 2:
				SetItem();
				break;
		}
	}

	public void SetWeapon()
	{
		AbilityUnlockEntry element = Singleton<NpcChoicePool>.Instance.GetEntryAt(_orderIndex);
		Sprite spi = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetWeaponData(element.Id).Texture);
		_icon.sprite = spi;
		// Weapon icons are resized, while the other kinds call Reset instead.
		_iconResize.Resize();

		// Unlock shows the icon in full color on its background. Open greys it and shows the
		// notification only if the ID is among the player's weapon card IDs. Unknow turns it into
		// a black silhouette. Any other state keeps the previous look.
		switch (element.State)
		{
			case ForgeItemState.Unlock:
				bg1.SetActive(true);
				_notificationObj.SetActive(false);
				_icon.material = null;
				_icon.color = Color.white;
				break;
			case ForgeItemState.Open:
				bg1.SetActive(false);
				PlayerData playerConfigManager = ModuleLocator.Get<PlayerData>();
				_notificationObj.SetActive(playerConfigManager.WeaponCardIds.Contains(element.Id));
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
				_icon.color = Color.gray;
				break;
			case ForgeItemState.Unknow:
				bg1.SetActive(false);
				_notificationObj.SetActive(false);
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				_icon.color = Color.black;
				break;
		}

		// The other two backgrounds are hidden here, so a reused cell never shows one left over
		// from another kind.
		bg2.SetActive(false);
		bg3.SetActive(false);
	}

	private void SetOrnament()
	{
		AbilityUnlockEntry element = Singleton<OrnamentCollection>.Instance.GetEntryByIndex(_orderIndex);
		Sprite spi = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetOrnamentData(element.Id).Texture);
		_icon.sprite = spi;
		_iconResize.Reset();

		switch (element.State)
		{
			case ForgeItemState.Unlock:
				bg2.SetActive(true);
				_notificationObj.SetActive(false);
				_icon.material = null;
				_icon.color = Color.white;
				break;
			case ForgeItemState.Open:
				bg2.SetActive(false);
				PlayerData playerConfigManager = ModuleLocator.Get<PlayerData>();
				// Same state rules as SetWeapon, but checked against the ornament card IDs.
				_notificationObj.SetActive(playerConfigManager.OrnamentCardIds.Contains(element.Id));
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
				_icon.color = Color.gray;
				break;
			case ForgeItemState.Unknow:
				bg2.SetActive(false);
				_notificationObj.SetActive(false);
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				_icon.color = Color.black;
				break;
		}

		bg1.SetActive(false);
		bg3.SetActive(false);
	}

	private void SetItem()
	{
		AbilityUnlockEntry element = Singleton<RandomItemAbilityPool>.Instance.GetEntryAt(_orderIndex);
		// The sprite name comes from the AbilityTexture field of the item's config.
		Sprite spi = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetRandomItemAbilityById(element.Id)["AbilityTexture"].Value);
		_icon.sprite = spi;
		_iconResize.Reset();
		switch (element.State)
		{
			case ForgeItemState.Unlock:
				bg3.SetActive(true);
				_notificationObj.SetActive(false);
				_icon.material = null;
				_icon.color = Color.white;
				break;
			case ForgeItemState.Open:
				bg3.SetActive(false);
				PlayerData playerConfigManager = ModuleLocator.Get<PlayerData>();
				_notificationObj.SetActive(playerConfigManager.ComponentCardIds.Contains(element.Id));
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
				_icon.color = Color.gray;
				break;
			case ForgeItemState.Unknow:
				bg3.SetActive(false);
				_notificationObj.SetActive(false);
				_icon.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.BlackImageShader);
				_icon.color = Color.black;
				break;
		}

		bg1.SetActive(false);
		bg2.SetActive(false);
	}

	public void OnSelected()
	{
		// Listeners receive this cell and its index as a two-element array.
		NotificationCenter.PostNotification(Locks.ThreadLocks.FirstLock, new object[] { this, _orderIndex });
	}

	public void AttachOutline(Transform outline)
	{
		// Reparented keeping its local values, then moved onto the cell's world position.
		outline.SetParent(transform, false);
		outline.position = transform.position;
		outline.gameObject.SetActive(true);
		// Placed at the notification's sibling index minus one. With children A, B and the
		// notification, the outline lands between A and B, so it draws below the notification.
		outline.SetSiblingIndex(_notificationObj.transform.GetSiblingIndex() - 1);
	}
}
}

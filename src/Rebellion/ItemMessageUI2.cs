/*
 * Fills an item tooltip panel with weapon stats, a quality background and up to three ability
 * slots, taken from an owned item or from a chest reward. Awake maps named children to fields and
 * records the resting position, and Start hides the panel. ShowItemMessageEx builds on
 * ShowItemMessage: it enlarges the panel, shows the weapon icon and makes filled ability icons
 * wobble as buttons, and three events forward their touches as slot indices. AbilityIconShake
 * plays a replace effect on one icon and returns a promise that resolves when the panel's jump
 * ends.
 */
using System;
using DG.Tweening;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Rebellion
{
	public class ItemMessageUI2 : GameDialogBase
	{
		/// <summary>
		/// Holds the promise for one AbilityIconShake call so the jump's completion callback can
		/// resolve it.
		/// </summary>
		private sealed class AbilityIconShakeState
		{
			public Promise promise;

			internal void OnJumpComplete()
			{
				promise.Resolve();
			}
		}

		private Text attackText;

		private Text ammoText;

		private Text speedText;

		private Text accuracyText;

		private Image background;

		/// <summary>
		/// Each array is indexed by ability slot 0 to 2 and is filled in Awake from children whose
		/// names end in 1 to 3.
		/// </summary>
		private Text[] abilityNameTexts = new Text[3];

		private Text[] abilityDescTexts = new Text[3];

		private Image[] abilityIcons = new Image[3];

		private Image weaponIcon;

		private GameObject weaponIconBg;

		private const string WhiteItemBg = "ui/whiteitembg";

		private const string GreenItemBg = "ui/greenitembg";

		private const string BlueItemBg = "ui/blueitembg";

		private const string PurpleItemBg = "ui/purpleitembg";

		private const string GoldenItemBg = "ui/goldenitembg";

		private const string ReplaceAbilityEffect = "ui/RepleceAbilityEffect";

		private Vector3 originalLocalPosition;

		/// <summary>
		/// When true, empty ability slots of an owned item still show the blank frame icon;
		/// OnDisable resets it to true.
		/// </summary>
		public bool ShowEmpty = true;

		private GameObject replaceEffect;

		public event Action<int> Ability1Touched;

		public event Action<int> Ability2Touched;

		public event Action<int> Ability3Touched;

		protected override void Awake()
		{
			base.Awake();
			background = GetComponent<Image>();
			// Only direct children are scanned and unlisted names are ignored; a slot whose child
			// is missing stays null, and later use of that slot throws.
			foreach (Transform item in base.transform)
			{
				switch (item.name)
				{
				case "Attack":
					attackText = item.GetComponent<Text>();
					break;
				case "Ammo":
					ammoText = item.GetComponent<Text>();
					break;
				case "Speed":
					speedText = item.GetComponent<Text>();
					break;
				case "Acc":
					accuracyText = item.GetComponent<Text>();
					break;
				case "SkillName1":
					abilityNameTexts[0] = item.GetComponent<Text>();
					break;
				case "SkillName2":
					abilityNameTexts[1] = item.GetComponent<Text>();
					break;
				case "SkillName3":
					abilityNameTexts[2] = item.GetComponent<Text>();
					break;
				case "Skill1":
					abilityIcons[0] = item.GetComponent<Image>();
					break;
				case "Skill2":
					abilityIcons[1] = item.GetComponent<Image>();
					break;
				case "Skill3":
					abilityIcons[2] = item.GetComponent<Image>();
					break;
				case "WeaponIconBg":
					weaponIconBg = item.gameObject;
					// The weapon icon is the first Image found under the first child of
					// WeaponIconBg, not on WeaponIconBg itself.
					weaponIcon = item.GetChild(0).GetComponentInChildren<Image>();
					break;
				case "SkillDesc1":
					abilityDescTexts[0] = item.GetComponent<Text>();
					break;
				case "SkillDesc2":
					abilityDescTexts[1] = item.GetComponent<Text>();
					break;
				case "SkillDesc3":
					abilityDescTexts[2] = item.GetComponent<Text>();
					break;
				}
			}
			// Saved so AbilityIconShake can jump back to the same resting place.
			originalLocalPosition = base.transform.localPosition;
		}

		private void Start()
		{
			base.gameObject.SetActive(value: false);
		}

		private void OnDisable()
		{
			// Disabling stops the wobble tweens and turns the buttons off, so a reopened panel
			// starts from a plain state.
			ShowEmpty = true;
			DisabledRepleceAbilityButton();
		}

		public void ShowItemMessageEx(Item.Item item)
		{
			// ShowItemMessage ends by disabling the ability buttons, so the enabling step must
			// come after this call.
			ShowItemMessage(item);
			base.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
			weaponIconBg.SetActive(value: true);
			string texture = item.ItemDataBase.Texture;
			weaponIcon.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(texture);
			weaponIcon.SetNativeSize();
			GeometryUtils.AlignByPivot(weaponIcon);
			EnabledRepleceAbilityButton(item);
		}

		public void UpdateAbilityMessage(int index, Sprite icon, string abilityName, string abilityDesc)
		{
			abilityIcons[index].sprite = icon;
			abilityNameTexts[index].text = abilityName;
			abilityDescTexts[index].text = abilityDesc;
		}

		public void DisabledRepleceAbilityButton()
		{
			// Tweens are tagged with this component's instance id, so this kills every wobble
			// sequence started by EnabledRepleceAbilityButton.
			DOTween.Kill(GetInstanceID());
			Image[] icons = abilityIcons;
			foreach (Image obj in icons)
			{
				obj.GetComponent<Button>().enabled = false;
				obj.GetComponent<Image>().raycastTarget = false;
				obj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}

		public void EnabledRepleceAbilityButton(Item.Item item)
		{
			int angle = 5;
			float duration = 0.15f;
			DOTween.Kill(GetInstanceID());
			for (int i = 0; i < abilityIcons.Length; i++)
			{
				Image image = abilityIcons[i];
				// Only slots with ability data get an active button; slots with no data are left
				// unchanged.
				if (item.RandomAbilityDatas != null && i < item.RandomAbilityDatas.Length && item.RandomAbilityDatas[i] != null)
				{
					image.GetComponent<Button>().enabled = true;
					image.GetComponent<Image>().raycastTarget = true;
					// The icon starts tilted -5 degrees, then swings to +5 and back over 0.15
					// each, looping until it is killed by id.
					image.transform.localRotation = Quaternion.Euler(0f, 0f, -angle);
					Sequence sequence = DOTween.Sequence();
					sequence.SetId(GetInstanceID());
					sequence.Append(image.transform.DOLocalRotate(new Vector3(0f, 0f, angle), duration).SetEase(Ease.InOutSine));
					sequence.Append(image.transform.DOLocalRotate(new Vector3(0f, 0f, -angle), duration).SetEase(Ease.InOutSine));
					sequence.SetLoops(-1);
				}
			}
		}

		public void ShowItemMessage(Item.Item item)
		{
			base.transform.localScale = Vector3.one;
			base.gameObject.SetActive(value: true);
			weaponIconBg.SetActive(value: false);
			SetQualityBackground(item.Quality);
			Item.WeaponItem weaponItem = item as Item.WeaponItem;
			if (weaponItem != null)
			{
				attackText.text = weaponItem.Damage.ToString();
				if (!(weaponItem.WeaponData is GunData gunData))
				{
					if (weaponItem.WeaponData is SwordData swordData)
					{
						ammoText.text = "-";
						speedText.text = GetSpeedText(swordData.AttackInterval);
						accuracyText.text = "-";
					}
				}
				else
				{
					// Ammo is looked up by weapon level counting from one: with 3 entries, level 2
					// reads Ammo[1] and level 4 shows a dash.
					ammoText.text = ((gunData.Ammo.Length < weaponItem.Level) ? "-" : gunData.Ammo[weaponItem.Level - 1].ToString());
					speedText.text = GetSpeedText(gunData.AttackInterval);
					accuracyText.text = gunData.DriftAngle.ToString();
				}
			}
			else
			{
				attackText.text = "";
				ammoText.text = "";
				speedText.text = "";
				accuracyText.text = "";
			}
			// At most three slots are filled; with a SlotCount of 2, the last loop clears and
			// hides the third slot.
			int count = Mathf.Min(3, item.SlotCount);
			if (item.RandomAbilityDatas != null)
			{
				for (int i = 0; i < count; i++)
				{
					// RandomAbilityDatas is read at each index below count, so when it is not null
					// it must have at least that many entries.
					KVLib.KeyValue keyValue = item.RandomAbilityDatas[i];
					if (keyValue != null)
					{
						abilityNameTexts[i].text = LocalizationManager.Translate(keyValue.Key);
						// The description key is the ability key with the configured suffix
						// appended.
						abilityDescTexts[i].text = LocalizationManager.Translate(keyValue.Key + GameConfig.DescriptionSuffix);
						abilityIcons[i].enabled = true;
						KVLib.KeyValue textureValue = keyValue["AbilityTexture"];
						if (textureValue != null)
						{
							abilityIcons[i].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(textureValue.Value);
						}
					}
					else
					{
						abilityNameTexts[i].text = "";
						abilityDescTexts[i].text = "";
						// Empty slots show the blank frame only while ShowEmpty is true.
						abilityIcons[i].enabled = ShowEmpty;
						abilityIcons[i].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("ui/技能框");
					}
				}
			}
			else
			{
				for (int j = 0; j < count; j++)
				{
					abilityNameTexts[j].text = "";
					abilityDescTexts[j].text = "";
					abilityIcons[j].enabled = ShowEmpty;
					abilityIcons[j].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("ui/技能框");
				}
			}
			for (int k = count; k < 3; k++)
			{
				abilityNameTexts[k].text = "";
				abilityDescTexts[k].text = "";
				abilityIcons[k].enabled = false;
			}
			// The plain display leaves ability icons inert; ShowItemMessageEx turns them back on
			// after this call.
			DisabledRepleceAbilityButton();
		}

		public void ShowItemMessage(ChestReward reward)
		{
			base.transform.localScale = Vector3.one;
			base.gameObject.SetActive(value: true);
			weaponIconBg.SetActive(value: false);
			// Weapon stats come from config data for the reward id, and the reward count is used
			// as the level when scaling damage and picking ammo.
			WeaponData weaponItemData = ConfigManager.Instance.GetWeaponItemData(reward.Id);
			SetQualityBackground(reward.Quality);
			WeaponData weaponData = weaponItemData;
			if (weaponData != null)
			{
				attackText.text = Item.WeaponItem.GetLevelValue(weaponData.Damage, reward.Count, 1f).ToString();
			}
			else
			{
				attackText.text = "";
			}
			if (weaponData != null)
			{
				attackText.text = Item.WeaponItem.GetLevelValue(weaponData.Damage, reward.Count, 1f).ToString();
				if (!(weaponData is GunData gunData))
				{
					if (weaponData is SwordData swordData)
					{
						ammoText.text = "-";
						speedText.text = GetSpeedText(swordData.AttackInterval);
						accuracyText.text = "-";
					}
				}
				else
				{
					ammoText.text = ((gunData.Ammo.Length < reward.Count) ? "-" : gunData.Ammo[reward.Count - 1].ToString());
					speedText.text = GetSpeedText(gunData.AttackInterval);
					accuracyText.text = gunData.DriftAngle.ToString();
				}
			}
			else
			{
				attackText.text = "";
				ammoText.text = "";
				speedText.text = "";
				accuracyText.text = "";
			}
			// The slot count follows the number of reward properties, capped at three, and is zero
			// when there are none, so the else branch runs no iterations and the last loop hides
			// all three slots.
			int count = Mathf.Min(3, (reward.Properties == null) ? 0 : reward.Properties.Length);
			if (reward.Properties != null)
			{
				for (int i = 0; i < count; i++)
				{
					KVLib.KeyValue keyValue = reward.Properties[i];
					if (keyValue == null)
					{
						abilityNameTexts[i].text = "";
						abilityDescTexts[i].text = "";
						// Unlike in the item view, empty reward slots always show the blank frame
						// and ignore ShowEmpty.
						abilityIcons[i].enabled = true;
						abilityIcons[i].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("ui/技能框");
						continue;
					}
					abilityNameTexts[i].text = LocalizationManager.Translate(keyValue.Key);
					abilityDescTexts[i].text = LocalizationManager.Translate(keyValue.Key + GameConfig.DescriptionSuffix);
					abilityIcons[i].enabled = true;
					if (keyValue["AbilityTexture"] != null)
					{
						abilityIcons[i].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(keyValue["AbilityTexture"].Value);
					}
				}
			}
			else
			{
				for (int j = 0; j < count; j++)
				{
					abilityNameTexts[j].text = "";
					abilityDescTexts[j].text = "";
					abilityIcons[j].enabled = true;
					abilityIcons[j].sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("ui/技能框");
				}
			}
			for (int k = count; k < 3; k++)
			{
				abilityNameTexts[k].text = "";
				abilityDescTexts[k].text = "";
				abilityIcons[k].enabled = false;
			}
			DisabledRepleceAbilityButton();
		}

		private string GetSpeedText(float attackInterval)
		{
			// Shorter attack intervals rank faster: 0.3 is below 0.42 but not below 0.19, so it
			// reads as fast; 0.72 or more reads as very slow.
			if (attackInterval < 0.19f)
			{
				return LocalizationManager.Translate("very_fast");
			}
			if (attackInterval < 0.42f)
			{
				return LocalizationManager.Translate("fast");
			}
			if (attackInterval < 0.6f)
			{
				return LocalizationManager.Translate("middle");
			}
			if (attackInterval < 0.72f)
			{
				return LocalizationManager.Translate("slow");
			}
			return LocalizationManager.Translate("very_slow");
		}

		private void SetQualityBackground(ItemQuality quality)
		{
			// A quality outside the five cases leaves the background sprite null.
			Sprite sprite = null;
			switch (quality)
			{
			case ItemQuality.white:
				sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(WhiteItemBg);
				break;
			case ItemQuality.green:
				sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(GreenItemBg);
				break;
			case ItemQuality.blue:
				sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(BlueItemBg);
				break;
			case ItemQuality.purple:
				sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(PurpleItemBg);
				break;
			case ItemQuality.golden:
				sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(GoldenItemBg);
				break;
			}
			background.sprite = sprite;
		}

		public void OnAbility1Touched()
		{
			// Each handler passes its zero-based slot index and does nothing when no listener is
			// attached.
			if (this.Ability1Touched != null)
			{
				this.Ability1Touched(0);
			}
		}

		public void OnAbility2Touched()
		{
			if (this.Ability2Touched != null)
			{
				this.Ability2Touched(1);
			}
		}

		public void OnAbility3Touched()
		{
			if (this.Ability3Touched != null)
			{
				this.Ability3Touched(2);
			}
		}

		public Image GetAbilityIcon(int index)
		{
			return abilityIcons[index];
		}

		public void Hide()
		{
			base.gameObject.SetActive(value: false);
			// The effect goes back to the pool through TrashMan only if AbilityIconShake created
			// one and it still exists.
			if ((bool)replaceEffect)
			{
				TrashMan.despawn(replaceEffect);
			}
		}

		public IPromise2 AbilityIconShake(int index)
		{
			AbilityIconShakeState state = new AbilityIconShakeState();
			state.promise = new Promise();
			Image image = abilityIcons[index];
			// Each call takes a fresh pooled effect and overwrites replaceEffect, so Hide despawns
			// only the latest one.
			replaceEffect = AssetBundles.AssetBundleManager.GetRecycledGameObject(ReplaceAbilityEffect, true);
			replaceEffect.transform.SetParent(image.transform, worldPositionStays: false);
			replaceEffect.transform.localPosition = Vector3.zero;
			Vector3[] corners = new Vector3[4];
			(image.transform as RectTransform).GetLocalCorners(corners);
			// Local corners list bottom-left first and top-right third, so this is minus a third
			// of the icon height: a 90-unit icon gives -30, and the panel dips down rather than up
			// on its way to the resting position.
			float jumpPower = (corners[0].y - corners[2].y) / 3f;
			base.transform.DOLocalJump(originalLocalPosition, jumpPower, 1, 0.3f).SetEase(Ease.Linear).OnComplete(state.OnJumpComplete);
			// The promise resolves through OnJumpComplete after the 0.3 linear jump.
			return state.promise;
		}
	}
}

/*
 * Offers one candidate random ability and lets the player swap it into a slot of the hero's main
 * weapon (category 0) or backpack weapon (any other category). Awake binds child widgets by name,
 * and Start routes the three slot-touch events of ItemMessageUI2 into OnReplaceAbility(int). That
 * handler checks gold and the ability's ExcludeWeapons list, plays a flying-cube animation, and
 * when it ends removes the old ability (optionally dropping it as an item) and adds the new one.
 * Callers set the ability with PlaceAbility and the category with SettingUIByWeaponAbility before
 * Show, and abilityCategory decides which weapon every step acts on.
 */
using DG.Tweening;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.AssetBundles;

namespace Rebellion {

	public class RepleceAbilityUI : WindowBase {

		const string ABILITY_CUBE_MODEL_PATH = "ui/AbilityCube";
		/// <summary>
		/// Stays -1 until SettingUIByWeaponAbility or Roll sets it; 0 selects the main weapon, and
		/// every other value, -1 included, selects the backpack weapon.
		/// </summary>
		int abilityCategory = -1;
		/// <summary>
		/// When true, a replaced ability is dropped at the weapon's position as a pickup item; an
		/// empty slot drops nothing.
		/// </summary>
		public bool dropOldAbility = true;
		Text priceText;
		/// <summary>
		/// Set by PlaceAbility; this is the name added to the weapon, so it must be set before a
		/// slot is touched.
		/// </summary>
		string abilityName;
		Image abilityIcon;
		Text abilityTitle, abilityDesc, abilityTipsText;
		Button leftBtn, rightBtn;
		GameObject abilityCubeEffect;
		public event Action<UnitController> AbilityReplaced;

		void Awake() {
			// Only direct children are matched, by exact name; a missing child leaves its field
			// null. The price label is the "Text" child of "Panel".
			foreach (Transform child in transform) {
				switch (child.name) {
					case "AbilityIcon":
						abilityIcon = child.GetComponent<Image>();
						break;
					case "AbilityName":
						abilityTitle = child.GetComponent<Text>();
						break;
					case "AbilityDesc":
						abilityDesc = child.GetComponent<Text>();
						break;
					case "Tips":
						abilityTipsText = child.GetComponent<Text>();
						break;
					case "Left":
						leftBtn = child.GetComponent<Button>();
						break;
					case "Right":
						rightBtn = child.GetComponent<Button>();
						break;
					case "Panel":
						priceText = child.Find("Text").GetComponent<Text>();
						break;
					default:
						break;
				}
			}
		}

		void Start() {

			var itemMessageUI2 = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null);
			// All three slot events share one handler; overload resolution picks
			// OnReplaceAbility(int), which receives the touched slot index.
			itemMessageUI2.Ability1Touched += OnReplaceAbility;
			itemMessageUI2.Ability2Touched += OnReplaceAbility;
			itemMessageUI2.Ability3Touched += OnReplaceAbility;
			abilityTipsText.gameObject.SetActive(false);
		}

		/// <summary>
		/// 价格设置
		/// </summary>
		public void UpdatePrice(int value) {
			Unit2 heroData = GameController.Instance.HeroEntity;
			// 按钮上的价格也设置
			priceText.text = value.ToString();
			// Gold equal to the price counts as affordable, so gold 50 with price 50 shows white.
			if (heroData.GetSceneComponent<GoldCmp>().CurrentGold() < value) {
				priceText.color = Color.red;
			} else {
				priceText.color = Color.white;
			}
		}
		private void OnDestroy() {
			var itemMessageUI2 = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null);
			// The Unity null check skips unsubscribing when ItemMessageUI2 has already been
			// destroyed.
			if (itemMessageUI2) {
				itemMessageUI2.Ability1Touched -= OnReplaceAbility;
				itemMessageUI2.Ability2Touched -= OnReplaceAbility;
				itemMessageUI2.Ability3Touched -= OnReplaceAbility;
			}
		}

		/// <summary>
		/// 更改属性
		/// </summary>
		public void PlaceAbility(string abilityName) {
			this.abilityName = abilityName;
			// The icon texture comes from the "Item/rand_abilities" config entry, and the
			// description key is the ability name plus GameConfig.DescriptionSuffix.
			string abilityTexture = ConfigManager.Instance.GetAbility("Item/rand_abilities", abilityName)["AbilityTexture"].Value;
			var parsedAbilityName = LocalizationManager.Translate(abilityName);
			string parsedAbilityDesc = LocalizationManager.Translate(abilityName + GameConfig.DescriptionSuffix);
			this.abilityTitle.text = parsedAbilityName;
			this.abilityDesc.text = parsedAbilityDesc;
			Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(abilityTexture);
			abilityIcon.sprite = sprite;
			SetActiveAbility(true);
		}

		/// <summary>
		/// 激活或者关闭
		/// </summary>
		public void SetActiveAbility(bool value) {
			// Icon, title, description and price are shown or hidden together; they are hidden
			// while the cube animation flies.
			abilityIcon.gameObject.SetActive(value);
			abilityTitle.gameObject.SetActive(value);
			abilityDesc.gameObject.SetActive(value);
			priceText.gameObject.SetActive(value);
		}


		/// <summary>
		/// 装备武器属性替换
		/// </summary>
		private void OnReplaceAbility(HeroWeaponCmp heroWeaponCmp, string abilityToRemove, int randomAbilityIndex) {
			// 添加武器属性
			if (abilityCategory == 0) {
				// Removal comes before the add so the slot is free for the new ability. The
				// main-weapon path passes abilityCategory (0 here), while the backpack path always
				// passes 0.
				heroWeaponCmp.RemoveWeaponAbility(abilityToRemove, abilityCategory);
				heroWeaponCmp.AddWeaponAbility(abilityName, abilityCategory, randomAbilityIndex);

			} else {
				// 添加副武器属性
				heroWeaponCmp.RemoveBackWeaponAbility(abilityToRemove, 0);
				heroWeaponCmp.AddBackWeaponAbility(abilityName, 0, randomAbilityIndex);

			}
			// 是否掉落替换出来的属性内容
			if (dropOldAbility) {
				// 返回属性对应的物品id
				var id = ConfigManager.Instance.GetRandomItemAbilityId(abilityToRemove);
				MapSystem.Instance2.DropItemManager.DropAbility((Vector2) heroWeaponCmp.transform.position, id);
			}
			AbilityReplaced?.Invoke(heroWeaponCmp.Controller);
		}

		/// <summary>
		/// 无属性时 需要替换上的装备属性刷新
		/// </summary>
		private void OnReplaceAbility(HeroWeaponCmp heroWeaponCmp, int randomAbilityIndex) {
			// Used for an empty slot, so nothing is removed or dropped.
			if (abilityCategory == 0) {
				heroWeaponCmp.AddWeaponAbility(abilityName, abilityCategory, randomAbilityIndex);

			} else {
				heroWeaponCmp.AddBackWeaponAbility(abilityName, 0, randomAbilityIndex);

			}
			AbilityReplaced?.Invoke(heroWeaponCmp.Controller);
		}

		private void OnReplaceAbility(int abilityIndex) {
			var heroData = GameController.Instance.HeroEntity;
			var weaponCmp = heroData.GetSceneComponent<HeroWeaponCmp>();

			Item.WeaponItem currentWeaponData;
			if (abilityCategory == 0) {
				currentWeaponData = weaponCmp.GetWeapon(0);
			} else {
				currentWeaponData = weaponCmp.GetBackpackWeapon(0);
			}
			GoldCmp goldCmp = weaponCmp.GetComponent<GoldCmp>();
			var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
			// The cost is the white-quality price for the current chapter and region. With too
			// little gold, the tip is shown and the handler returns without changing the weapon.
			int replaceGoldAmount = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, ItemQuality.white, MapSystem.Instance2.ChapterIndex);
			if (goldCmp.CurrentGold() < replaceGoldAmount) {
				abilityTipsText.gameObject.SetActive(true);
				return;
			}
			// 通过属性配置中的 ExcludeWeapons 判断当前武器是否可以替换该属性
			var abilityKV = ConfigManager.Instance.GetAbility("Item/rand_abilities", abilityName);
			var weaponConfig = true;
			if (abilityKV["ExcludeWeapons"] != null) {
				// ExcludeWeapons holds weapon categories separated by spaces, and tokens that do
				// not parse are skipped. For example, "2 5" blocks a weapon whose category is 5.
				var exclude = abilityKV["ExcludeWeapons"].Value.Split(' ');
				foreach (var config_Cat in exclude) {
					if (int.TryParse(config_Cat, NumberStyles.Number, null, out var outCategory)) {
						if (outCategory == currentWeaponData.WeaponData.Category) {
							weaponConfig = false;
							break;
						}
					}
				}
			}

			if (weaponConfig) {
				var itemMessageUI2 = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null);
				Vector3 curAbilityIconPosition = itemMessageUI2.GetAbilityIcon(abilityIndex).transform.position;
				SetActiveAbility(false);
				// Both navigation buttons are disabled here and stay disabled when the animation
				// finishes.
				leftBtn.interactable = rightBtn.interactable = false;
				this.TransformIcon2Card(curAbilityIconPosition).OnComplete(() => {

					// 在带选择卡牌界面点击按钮修改属性
					if (abilityIndex < currentWeaponData.RandomAbilityDatas.Length) {
						if (currentWeaponData.RandomAbilityDatas[abilityIndex] == null) {
							OnReplaceAbility(weaponCmp, abilityIndex);
						} else {
							if (abilityIndex < currentWeaponData.RandomAbilityDatas.Length) {
								OnReplaceAbility(weaponCmp, currentWeaponData.RandomAbilityDatas[abilityIndex].Key, abilityIndex);
							} else {
								OnReplaceAbility(weaponCmp, abilityIndex);
							}
						}
					}
					UpdateAbility(abilityIndex);
					itemMessageUI2.AbilityIconShake(abilityIndex);
				});
			} else {
				Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show(LocalizationManager.Translate("weapon_cant_replece_this_ability"), 2f);
				// 提示无法更改
			}
		}

		/// <summary>
		/// 卡牌图片变化到指定属性图片
		/// </summary>
		private Promises.IPromise2 TransformIcon2Card(Vector3 pointPosition) {
			var rs = new Promises.Promise();
			// Disabling the replace buttons keeps a second swap from starting while the cube is in
			// flight.
			Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).DisabledRepleceAbilityButton();

			abilityCubeEffect = AssetBundleManager.GetRecycledGameObject(ABILITY_CUBE_MODEL_PATH, true);
			abilityCubeEffect.transform.localScale = new Vector3(100f, 100f, 20f);
			abilityCubeEffect.transform.SetParent(transform.parent, false);
			Transform front = abilityCubeEffect.transform.Find("Front");
			front.GetComponent<SpriteRenderer>().sprite = this.abilityIcon.sprite;
			// Both ends are converted into the parent's local space because the cube is positioned
			// by localPosition.
			Vector3 from = abilityCubeEffect.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(abilityIcon.transform.position);
			this.abilityCubeEffect.transform.localPosition = from;

			Vector3 to = abilityCubeEffect.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(pointPosition);
			Vector3 g = abilityCubeEffect.transform.parent.worldToLocalMatrix.MultiplyVector(new Vector3(0, -50f, 50));
			float duration = 0.7f;
			// The path is p(t) = from + speed·t + ½·g·t². The y speed is chosen so that gravity is
			// cancelled at t = duration. With g.y = -50 and no height difference, ys = 17.5, and
			// 17.5·0.7 − 25·0.49 = 0 lands exactly on target. For z, zs = −g.z·duration/2 makes
			// the depth offset zero again at the end, so the cube arcs out and back.
			float xs = (to.x - from.x) / duration;
			float ys = (to.y - from.y) / duration - 0.5f * g.y * duration;
			float zs = -g.z * duration / 2;
			var speed = new Vector3(xs, ys, zs);
			float a = 0;
			// The tweened value runs linearly from 0 to duration, so x is the elapsed seconds. On
			// completion the cube is despawned, the field is cleared, and the promise resolves,
			// which runs the replace step.
			DOTween.To(() => a, (x) => {
					abilityCubeEffect.transform.localPosition = from + speed * ((float) x) + 0.5f * g * x * x;
				}, duration, duration)
				.SetEase(Ease.Linear)
				.OnComplete(() => {
					TrashMan.despawn(abilityCubeEffect);
					abilityCubeEffect = null;
					rs.Resolve();
				});

			// One full turn over the same duration as the flight.
			abilityCubeEffect.transform.DORotate(new Vector3(-360, 0, 0), duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);

			return rs;
		}

		/// <summary>
		/// 定制化武器属性替换pannel
		/// </summary>
		public void SettingUIByWeaponAbility(int abilityCount, int category) {
			abilityCategory = category;
			// Left and right are usable only when more than one ability exists, so a count of 1
			// disables both.
			leftBtn.interactable = rightBtn.interactable = (abilityCount > 1);
		}

		public void Show(bool occupyEmpty = true) {

			gameObject.SetActive(true);
			var weaponCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
			Item.WeaponItem currentWeaponData;
			if (abilityCategory == 0) {
				currentWeaponData = weaponCmp.GetWeapon(0);
			} else {
				currentWeaponData = weaponCmp.GetBackpackWeapon(0);
			}
			var itemMessageUI2 = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null);
			// Passes occupyEmpty through as ShowEmpty, then shows the weapon chosen by
			// abilityCategory in ItemMessageUI2.
			itemMessageUI2.ShowEmpty = occupyEmpty;
			itemMessageUI2.ShowItemMessageEx(currentWeaponData);
		}

		public void UpdateAbility(int abilityIndex) {
			var itemMessageUI2 = Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null);
			// Copies this window's current icon, title and description into the given slot of
			// ItemMessageUI2.
			itemMessageUI2.UpdateAbilityMessage(abilityIndex, this.abilityIcon.sprite, this.abilityTitle.text, this.abilityDesc.text);
		}

		public override void CloseWindow() {
			base.CloseWindow();
			Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
			// Despawns a cube still in flight when the window closes.
			if (abilityCubeEffect) {
				TrashMan.despawn(abilityCubeEffect);
			}
		}

		public bool IsActive() {
			return gameObject.activeInHierarchy;
		}

		public void Roll() {
			// Toggles between main (0) and backpack (1), so -1 becomes 0, then refreshes the view
			// with empty slots shown.
			if (abilityCategory == 0) {
				abilityCategory = 1;
			} else {
				abilityCategory = 0;
			}
			Show();
		}
	}
}

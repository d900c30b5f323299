/*
 * Shows the hero's first-weapon ability slots as a row of pooled icons, with a highlight image on
 * the selected slot, and rebuilds the row whenever that weapon or its abilities change. A
 * replacement sends a cube sprite flying from a world position to the target slot. When it lands,
 * it writes the new ability into the weapon, drops any old one as a pickup and shakes the panel.
 * _pendingReplaceCount counts flights still in the air, and while it is above zero, rebuilds leave
 * the selection alone. A separate info panel pops up with description text and fades out after
 * three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KVLib;
using Rebellion.AssetBundles;
using Promises;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class AbilityDisplayUI : MonoBehaviour
	{
		private const string AbilityCubePath = "ui/AbilityCube";
		private const string ReplaceEffectPath = "ui/RepleceAbilityEffect";
		private TrashManRecycleBin _recycleBin;
		private Transform _iconPanel;
		private Transform _infoPanel;
		private GameObject _iconTemplate;
		[SerializeField]
		private Image _select;
		private Vector3 _iconPanelOrigin;
		/// <summary>
		/// Live icons in slot order, so an index here matches an index into the weapon's
		/// RandomAbilityDatas.
		/// </summary>
		private List<AbilityIcon> _icons = new List<AbilityIcon>(6);
		/// <summary>
		/// Icons that were deactivated on clear and are reused before the template is instantiated
		/// again.
		/// </summary>
		private Queue<AbilityIcon> _iconPool = new Queue<AbilityIcon>(6);
		private int _selectedIndex = -1;
		/// <summary>
		/// Above zero while a cube flight is in progress; BuildIcons then skips its automatic
		/// selection so a rebuild cannot move the selection away from where RepleceAbility put it.
		/// </summary>
		private int _pendingReplaceCount;
		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			// -1 hides the highlight and parents it back to this object, so it is not pooled along
			// with an icon. Any other value must be a valid index into _icons; the highlight is
			// reparented onto that icon, 3 units above its centre.
			private set
			{
				_selectedIndex = value;
				if (_selectedIndex == -1)
				{
					_select.gameObject.SetActive(false);
					_select.transform.SetParent(base.transform);
				}
				else
				{
					_select.gameObject.SetActive(true);
					Transform parent = _icons[_selectedIndex].transform;
					_select.transform.SetParent(parent, false);
					_select.transform.localPosition = new Vector2(0f, 3f);
				}
			}
		}

		private void Awake()
		{
			_iconPanel = base.transform.Find("AbilityIconPanel");
			_infoPanel = base.transform.Find("AbilityInfoPanel");
			_iconTemplate = _iconPanel.Find("Icon").gameObject;
			_iconTemplate.SetActive(false);
			_iconPanelOrigin = _iconPanel.localPosition;
		}

		private void Start()
		{
			UnitSpawnMgr.Instance.HeroSpawned += OnHeroSpawned;
		}

		private void OnHeroSpawned(Unit2 hero)
		{
			Init(hero);
		}

		public void Init(Unit2 unit)
		{
			RefreshAbilities(unit);
			HeroWeaponCmp heroWeaponCmp = unit.GetSceneComponent<HeroWeaponCmp>();
			// These handlers all rebuild the whole row from the weapon's current data rather than
			// patching single icons.
			heroWeaponCmp.OnWeaponChanged += (weapon) =>
			{
				RefreshAbilities(unit);
			};
			heroWeaponCmp.OnWeaponRemoved += (weapon) =>
			{
				RefreshAbilities(unit);
			};
			heroWeaponCmp.AddAbilityEvent = (Action<Rebellion.Item.WeaponItem>)Delegate.Combine(heroWeaponCmp.AddAbilityEvent, (Action<Rebellion.Item.WeaponItem>)delegate
			{
				RefreshAbilities(unit);
			});
			heroWeaponCmp.RemoveAbilityEvent = (Action<Rebellion.Item.WeaponItem>)Delegate.Combine(heroWeaponCmp.RemoveAbilityEvent, (Action<Rebellion.Item.WeaponItem>)delegate
			{
				RefreshAbilities(unit);
			});
			// The panel starts hidden until Show is called.
			base.gameObject.SetActive(false);
		}

		private void RefreshAbilities(Unit2 unit)
		{
			ClearIcons();
			HeroWeaponCmp heroWeaponCmp = unit.GetSceneComponent<HeroWeaponCmp>();
			BuildIcons(heroWeaponCmp.GetWeapon(0));
		}

		public void Show()
		{
			base.gameObject.SetActive(true);
			// Also cancels a pending HideDelayed, and any info-panel auto-hide that DisPlayAbility
			// scheduled.
			StopAllCoroutines();
		}

		public void Hide()
		{
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(HideDelayed());
			}
		}

		private IEnumerator HideDelayed()
		{
			yield return new WaitForSeconds(2f);
			base.gameObject.SetActive(false);
		}

		public void OnSelectAbility(AbilityIcon icon)
		{
			SelectedIndex = _icons.FindIndex((AbilityIcon item) => item == icon);
			Debug.Log(SelectedIndex);
		}

		private void ClearIcons()
		{
			// Icons are only deactivated and queued, never destroyed, so the pool grows to the
			// largest slot count seen.
			foreach (AbilityIcon item in _icons)
			{
				RecycleIcon(item);
			}
			_icons.Clear();
		}

		private void BuildIcons(Rebellion.Item.WeaponItem weapon)
		{
			if (weapon == null)
			{
				return;
			}
			KeyValue[] randomAbilityDatas = weapon.RandomAbilityDatas;
			if (randomAbilityDatas != null)
			{
				int count = randomAbilityDatas.Length;
				bool foundEmpty = false;
				for (int i = 0; i < count; i++)
				{
					KeyValue keyValue = randomAbilityDatas[i];
					// A null entry is an empty slot; it gets the fixed placeholder frame and
					// title.
					if (keyValue == null)
					{
						AbilityIcon abilityIcon = GetIcon();
						abilityIcon.transform.SetSiblingIndex(i);
						string title = "技能插槽";
						string image = "ui/技能框";
						abilityIcon.InitData(image, title);
						_icons.Add(abilityIcon);
						// Selects the first empty slot. For example, entries [A, null, null]
						// select 1, so the next replacement fills the leftmost gap.
						if (!foundEmpty && _pendingReplaceCount == 0)
						{
							SelectedIndex = i;
							foundEmpty = true;
						}
					}
					else
					{
						AbilityIcon abilityIcon = GetIcon();
						abilityIcon.transform.SetSiblingIndex(i);
						string display = LocalizationManager.Translate(keyValue.Key + GameConfig.DescriptionSuffix);
						KeyValue texture = keyValue["AbilityTexture"];
						if (texture != null)
						{
							abilityIcon.InitData(texture.Value, display);
						}
						else
						{
							Debug.LogError("No texuture for ability " + keyValue.Key);
						}
						_icons.Add(abilityIcon);
					}
				}
				// With no empty slot, the selection is only kept in range. -1 becomes 0, and 5
				// with three slots becomes 2.
				if (!foundEmpty && _pendingReplaceCount == 0)
				{
					if (_selectedIndex < 0 && count > 0)
					{
						SelectedIndex = 0;
					}
					else if (_selectedIndex >= count)
					{
						SelectedIndex = count - 1;
					}
				}
			}
			else if (_pendingReplaceCount == 0)
			{
				SelectedIndex = -1;
			}
		}

		private AbilityIcon GetIcon()
		{
			// A pooled icon keeps its earlier parent; the caller's SetSiblingIndex puts it in the
			// right place.
			if (_iconPool.Count > 0)
			{
				AbilityIcon abilityIcon = _iconPool.Dequeue();
				abilityIcon.gameObject.SetActive(true);
				return abilityIcon;
			}
			GameObject iconObject = UnityEngine.Object.Instantiate(_iconTemplate);
			iconObject.transform.SetParent(_iconPanel, false);
			iconObject.SetActive(true);
			return iconObject.GetComponent<AbilityIcon>();
		}

		private void RecycleIcon(AbilityIcon icon)
		{
			icon.gameObject.SetActive(false);
			_iconPool.Enqueue(icon);
		}

		public void DisPlayAbility(string text, Vector2 position)
		{
			_infoPanel.GetComponentInChildren<Text>().text = text;
			_infoPanel.position = position;
			ShowInfoPanel();
			// Restarts the 3-second timer, so a quick second call keeps the panel up for a full
			// three seconds from that call.
			StopAllCoroutines();
			StartCoroutine(DelayedCall(3f, delegate
			{
				HideInfoPanel();
			}));
		}

		private void ShowInfoPanel()
		{
			// Killing running tweens stops a fade begun by HideInfoPanel from finishing and
			// deactivating the panel just shown.
			_infoPanel.DOKill();
			_infoPanel.gameObject.SetActive(true);
			_infoPanel.localScale = Vector3.zero;
			_infoPanel.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutSine);
			CanvasGroup component = _infoPanel.GetComponent<CanvasGroup>();
			component.DOKill();
			component.alpha = 1f;
		}

		private void HideInfoPanel()
		{
			_infoPanel.DOKill();
			CanvasGroup component = _infoPanel.GetComponent<CanvasGroup>();
			component.DOKill();
			component.DOFade(0f, 0.3f).SetEase(Ease.OutSine).onComplete += delegate
			{
				_infoPanel.gameObject.SetActive(false);
			};
		}

		private IEnumerator DelayedCall(float delay, Action callback)
		{
			yield return new WaitForSeconds(delay);
			callback();
		}

		/// <summary>
		/// Keeps the info panel from staying visible when the whole display is re-enabled later.
		/// </summary>
		private void OnDisable()
		{
			_infoPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns false, and changes nothing, when no slot is selected or the first weapon has no
		/// slots. Otherwise it starts the flight and returns true before the ability is applied.
		/// </summary>
		public bool RepleceAbility(string abilityName, Vector3 position)
		{
			if (_selectedIndex == -1)
			{
				return false;
			}
			Unit2 hero = GameController.Instance.HeroEntity;
			HeroWeaponCmp heroWeapon = hero.GetSceneComponent<HeroWeaponCmp>();
			Rebellion.Item.WeaponItem weapon = heroWeapon.GetWeapon(0);
			if (weapon == null || weapon.RandomAbilityDatas == null || weapon.RandomAbilityDatas.Length == 0)
			{
				return false;
			}
			_pendingReplaceCount++;
			int iconIndex = _selectedIndex;
			// Weapon switching is blocked for 1.5 seconds, longer than the 0.7-second flight, and
			// UnlockSwitchWeapon lifts the block.
			hero.AddStatus(UnitState2.NoSwitchWeapon);
			Invoke("UnlockSwitchWeapon", 1.5f);
			// Moves the highlight to the next empty slot after the target so a quick follow-up
			// replacement fills a different slot. If none is empty, the selection stays on the
			// target.
			for (int i = iconIndex + 1; i < weapon.RandomAbilityDatas.Length; i++)
			{
				if (weapon.RandomAbilityDatas[i] == null)
				{
					SelectedIndex = i;
					break;
				}
			}
			RandomItemAbilityData randomItemAbilityData = ConfigManager.Instance.GetRandomItemAbilityData(abilityName);
			WorldToCanvasWorldPos(position, out var canvasPos);
			FlyAbilityCube(randomItemAbilityData.Texture, canvasPos, _icons[iconIndex].transform.position).Then(delegate
			{
				_pendingReplaceCount--;
				// The weapon is read again on landing because it may have changed during the
				// flight. The index is clamped to the current slot count.
				weapon = heroWeapon.GetWeapon(0);
				if (iconIndex >= weapon.RandomAbilityDatas.Length)
				{
					iconIndex = weapon.RandomAbilityDatas.Length - 1;
				}
				KeyValue keyValue = weapon.RandomAbilityDatas[iconIndex];
				// An occupied slot gives up its old ability as a pickup near the hero before the
				// new one is written in.
				if (keyValue != null)
				{
					DropItem(keyValue.Key, heroWeapon.transform.position);
					heroWeapon.RemoveWeaponAbility(0, iconIndex);
				}
				heroWeapon.AddWeaponAbility(abilityName, 0, iconIndex);
				AbilityIconShake(iconIndex).Then(delegate
				{
				});
			});
			return true;
		}

		private void DropItem(string abilityName, Vector3 position)
		{
			int randomItemAbilityId = ConfigManager.Instance.GetRandomItemAbilityId(abilityName);
			// The integer Range overload returns -3 to 2 on each axis.
			Vector3 positionOffset = new Vector3(UnityEngine.Random.Range(-3, 3), UnityEngine.Random.Range(-3, 3), -10f);
			MapSystem.Instance2.DropItemManager.DropAbility(position, randomItemAbilityId, positionOffset, false);
		}

		private void UnlockSwitchWeapon()
		{
			GameController.Instance.HeroEntity.RemoveStatus(UnitState2.NoSwitchWeapon);
		}

		/// <summary>
		/// Moves the cube along a ballistic arc in its parent's local space. The promise resolves
		/// once the cube has landed and been despawned.
		/// </summary>
		private IPromise2 FlyAbilityCube(string texture, Vector3 fromPosition, Vector3 toPosition)
		{
			Promise promise = new Promise();
			GameObject flyer = AssetBundleManager.GetRecycledGameObject(AbilityCubePath, true);
			flyer.transform.localScale = new Vector3(100f, 100f, 20f);
			flyer.transform.SetParent(base.transform.parent, false);
			flyer.transform.Find("Front").GetComponent<SpriteRenderer>().sprite = AssetBundleManager.LoadAsset<Sprite>(texture);
			Vector3 startPosition = flyer.transform.localPosition = flyer.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(fromPosition);
			Vector3 targetPosition = flyer.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(toPosition);
			Vector3 gravity = flyer.transform.parent.worldToLocalMatrix.MultiplyVector(new Vector3(0f, -50f, 50f));
			float duration = 0.7f;
			float vx = (targetPosition.x - startPosition.x) / duration;
			// Chosen so that start + vy*T + 0.5*g*T*T lands on target.y at T = 0.7. If the parent
			// matrix were identity and the icon were 100 units higher, vy would be 100/0.7 +
			// 0.5*50*0.7, about 160.4.
			float vy = (targetPosition.y - startPosition.y) / duration - 0.5f * gravity.y * duration;
			// Makes the z motion return to its start at T, since vz*T + 0.5*g.z*T*T = 0. This
			// gives an out-and-back bulge in depth.
			float vz = (0f - gravity.z) * duration / 2f;
			Vector3 velocity = new Vector3(vx, vy, vz);
			// The tween runs the value from 0 to 0.7 over 0.7 seconds with linear easing, so t is
			// real elapsed time on the arc.
			DOTween.To(() => 0f, delegate(float t)
			{
				flyer.transform.localPosition = startPosition + velocity * t + 0.5f * gravity * t * t;
			}, duration, duration).SetEase(Ease.Linear).onComplete += delegate
			{
				TrashMan.despawn(flyer);
				promise.Resolve();
			};
			flyer.transform.DORotate(new Vector3(-360f, 0f, 0f), duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);
			// Meanwhile the cube spins one full turn about x and shrinks to 74% of its size.
			Vector3 targetScale = flyer.transform.localScale * 0.74f;
			flyer.transform.DOScale(targetScale, duration).SetEase(Ease.Linear);
			return promise;
		}

		/// <summary>
		/// Maps a world point seen by the game camera onto this canvas. It returns false, with a
		/// zero position, when the point is behind the camera.
		/// </summary>
		public bool WorldToCanvasWorldPos(Vector3 worldPos, out Vector3 canvasWorldPos)
		{
			Vector3 viewport = CameraController.Instance.CameraComponent.WorldToViewportPoint(worldPos);
			if (viewport.z < 0f)
			{
				canvasWorldPos = Vector3.zero;
				return false;
			}
			// Recentres the viewport so 0 is the screen centre and the range is -0.5 to 0.5.
			viewport.x -= 0.5f;
			viewport.y -= 0.5f;
			Canvas canvas = GetComponentInParent<Canvas>();
			Rect pixelRect = canvas.pixelRect;
			Vector3 canvasOffset = new Vector3(pixelRect.width * viewport.x, pixelRect.height * viewport.y, 0f);
			canvasWorldPos = canvasOffset;
			RectTransform rectTransform = canvas.transform as RectTransform;
			// Converts pixels to canvas units. For example, viewport x 0.75 on a 1920-pixel screen
			// gives 480 pixels, and with a 1280-wide canvas rect it becomes 480 / 1.5 = 320 units
			// right of centre.
			canvasWorldPos.x /= (float)Screen.width / rectTransform.rect.size.x;
			canvasWorldPos.y /= (float)Screen.height / rectTransform.rect.size.y;
			canvasWorldPos = canvas.transform.localToWorldMatrix.MultiplyPoint3x4(canvasWorldPos);
			return true;
		}

		/// <summary>
		/// The promise follows the replace effect's Stopped event, not the panel tween.
		/// </summary>
		public IPromise2 AbilityIconShake(int iconIndex)
		{
			Promise promise = new Promise();
			AbilityIcon abilityIcon = _icons[iconIndex];
			GameObject effect = AssetBundleManager.GetRecycledGameObject(ReplaceEffectPath, true);
			effect.transform.SetParent(abilityIcon.transform, false);
			effect.transform.localPosition = Vector2.zero;
			Vector3[] corners = new Vector3[4];
			(abilityIcon.transform as RectTransform).GetLocalCorners(corners);
			// Killing the previous sequence by id stops shakes from stacking. The move back to
			// _iconPanelOrigin restores the panel even if an interrupted jump left it offset.
			DOTween.Kill("abilitypaneljump", false);
			Sequence sequence = DOTween.Sequence();
			sequence.SetId("abilitypaneljump");
			Sequence jump = _iconPanel.DOLocalJump(_iconPanel.localPosition, -38f, 1, 0.2f);
			sequence.Append(jump);
			Tweener moveBack = _iconPanel.DOLocalMove(_iconPanelOrigin, 0.1f);
			sequence.Append(moveBack);
			sequence.onComplete = (TweenCallback)Delegate.Combine(sequence.onComplete, (TweenCallback)delegate
			{
				Debug.Log("origin" + _iconPanelOrigin);
				Debug.Log(_iconPanel.localPosition);
			});
			effect.GetComponent<BaseEffect>().Stopped += () => promise.Resolve();
			return promise;
		}
	}
}

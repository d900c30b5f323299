/*
 * Shows a chest's progress toward opening and opens it on pick-up. Type 0 compares
 * PlayerData.NormalBoxCoin with ServerSettings.RetryLimit, and type 1 compares GoldBoxCoin with
 * ServerSettings.TimeoutSeconds. Static snapshots of both counters are taken in OnDestroy. A later
 * chest instance uses them as a baseline: RefreshDisplay shows the baseline, and UpdateData
 * animates from the baseline to the current count. A hero entering the trigger registers the chest
 * as a pick-up target. OnPickUp then shows a toast or asks PlayerData.OpenBox, whose callback
 * opens the reward window and refreshes the bar.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	/// <summary>
	/// Rcoin宝箱控制器
	/// </summary>
	public class RChestController : MonoBehaviour, IPickUpTarget
	{
		/// <summary>
		/// These four references are found by child path in Awake, so the prefab must contain
		/// "skin", "ItemRoot", and the bar and text under "ItemRoot/Canvas/Image".
		/// </summary>
		private SkeletonAnimation _skeleton;

		private Transform _itemRoot;

		private TextMeshProUGUI _countText;

		private Image _progressBar;

		/// <summary>
		/// 是否展示道具浮窗
		/// </summary>
		private bool _showItemTip = false;
		/// <summary>
		/// 类型：0是银色1是金色
		/// </summary>
		public int type;
		/// <summary>
		/// Shared by every chest of the matching type; 0 means no snapshot has been taken, and the
		/// counters are then shown directly.
		/// </summary>
		static int s_lastNormalCoin = 0;
		static int s_lastGoldCoin = 0;

		private void Awake()
		{
			this._skeleton = base.transform.Find("skin").GetComponent<SkeletonAnimation>();
			this._itemRoot = base.transform.Find("ItemRoot");
			this._progressBar = base.transform.Find("ItemRoot/Canvas/Image/bar").GetComponent<Image>();
			this._countText = base.transform.Find("ItemRoot/Canvas/Image/Text").GetComponent<TextMeshProUGUI>();
		}

		void Start()
		{
			this.RefreshDisplay();
		}

		private void OnDestroy()
		{
			var data = ModuleLocator.Get<PlayerData>();
			// Snapshots the counters so the next chest instance can tell how much was gained
			// since.
			s_lastNormalCoin = data.NormalBoxCoin;
			s_lastGoldCoin = data.GoldBoxCoin;
		}

		/// <summary>
		/// Written only by UpdateProgressView: true exactly when the displayed bar is full.
		/// </summary>
		bool _canOpen = false;

		/// <summary>
		/// 防止重复触发
		/// </summary>
		private bool _isShaking = false;

		/// <summary>
		/// 播放一个动画 让箱子弹跳
		/// </summary>
		public void ShakeBox()
		{
			// While _isShaking is set, further calls return at once.
			if (_isShaking)
				return;
			_isShaking = true;
			StartCoroutine(ShakeRoutine());
		}

		private IEnumerator ShakeRoutine()
		{
			yield return new WaitForSeconds(0.3f);
			// After 0.3 s, moves the skin to local y 0.1 over 0.1 s for 6 loops, then tweens it
			// back to y 0.
			var tweener = _skeleton.transform.DOLocalMoveY(0.1f, 0.1f).SetLoops(6).Play();

			tweener.OnComplete(() => _skeleton.transform.DOLocalMoveY(0f, 0.1f));
		}

		/// <summary>
		/// 判断此箱子有无收集过物品
		/// </summary>
		public bool HasGetCoin()
		{
			// True only if the counter grew past the snapshot, e.g. snapshot 3 and counter 5; with
			// both at 0 it is false.
			var data = ModuleLocator.Get<PlayerData>();
			var current = 0;
			if (type == 0)
			{
				current = data.NormalBoxCoin;
				if (current > s_lastNormalCoin)
				{
					return true;
				}
			}
			else
			{
				current = data.GoldBoxCoin;
				if (current > s_lastGoldCoin)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 根据当前道具个数等信息初始化表面
		/// </summary>
		private void RefreshDisplay()
		{
			var data = ModuleLocator.Get<PlayerData>();
			if (type == 0)
			{
				var current = data.NormalBoxCoin;
				var fillAmount = 0f;
				//修改为从上次领完道具为显示上下限，避免获得大量RCOIN导致进度条不动
				if (s_lastNormalCoin != 0 && s_lastNormalCoin < current)
				{
					current = s_lastNormalCoin;
				}
				// Fill is count over limit, clamped: 4 of 10 gives 0.4, and a count above the
				// limit gives 1.
				fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.RetryLimit);
				UpdateProgressView(current, ServerSettings.RetryLimit, fillAmount);
			}
			else if (type == 1)
			{
				var current = data.GoldBoxCoin;
				var fillAmount = 0f;
				// Same capping as the normal chest, measured against
				// ServerSettings.TimeoutSeconds.
				if (s_lastGoldCoin != 0 && s_lastGoldCoin < current)
				{
					current = s_lastGoldCoin;
				}
				fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.TimeoutSeconds);
				UpdateProgressView(current, ServerSettings.TimeoutSeconds, fillAmount);
			}
		}
		/// <summary>
		/// 更新当前进度
		/// </summary>
		public void UpdateData()
		{
			var data = ModuleLocator.Get<PlayerData>();
			if (type == 0)
			{
				var current = data.NormalBoxCoin;
				var fillAmount = 0f;
				// With snapshot 4 and counter 9, distance is 5. The tween drives lerp from 0 to 1
				// over 1 s, and each update shows 4 + floor(5 * lerp): 6 at lerp 0.5, and 9 at the
				// end.
				if (s_lastNormalCoin != 0 && s_lastNormalCoin < current)
				{
					var distance = current - s_lastNormalCoin;
					current = s_lastNormalCoin;
					var lerp = 0f;
					DOTween.To(() => lerp, delegate (float value)
					{
						lerp = value;
					}, 1, 1f).onUpdate = delegate
					{
						current = s_lastNormalCoin + UnityEngine.Mathf.FloorToInt(distance * lerp);
						fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.RetryLimit);
						UpdateProgressView(current, ServerSettings.RetryLimit, fillAmount);
					};
				}
				else
				{
					// With no snapshot, or no gain over it, the bar jumps straight to the counter.
					fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.RetryLimit);
					UpdateProgressView(current, ServerSettings.RetryLimit, fillAmount);
				}
			}
			else if (type == 1)
			{
				var current = data.GoldBoxCoin;
				var fillAmount = 0f;
				if (s_lastGoldCoin != 0 && s_lastGoldCoin < current)
				{
					var distance = current - s_lastGoldCoin;
					current = s_lastGoldCoin;
					var lerp = 0f;
					DOTween.To(() => lerp, delegate (float value)
					{
						lerp = value;
					}, 1, 1f).onUpdate = delegate
					{
						current = s_lastGoldCoin + UnityEngine.Mathf.FloorToInt(distance * lerp);
						fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.TimeoutSeconds);
						UpdateProgressView(current, ServerSettings.TimeoutSeconds, fillAmount);
					};
				}
				else
				{
					fillAmount = Mathf.Clamp01((float)current / (float)ServerSettings.TimeoutSeconds);
					UpdateProgressView(current, ServerSettings.TimeoutSeconds, fillAmount);
				}
			}
		}

		private void UpdateProgressView(int count, int max, float fillAmount)
		{
			this._countText.text = $"{count}/{max}";
			this._progressBar.fillAmount = fillAmount;
			// A full bar loops "5" and allows opening; anything less loops "1" and blocks it.
			if (this._progressBar.fillAmount >= 1f)
			{
				this._skeleton.state.SetAnimation(0, "5", loop: true);
				this._canOpen = true;
			}
			else
			{
				this._skeleton.state.SetAnimation(0, "1", loop: true);
				this._canOpen = false;
			}
		}

		/// <summary>
		/// 是否已经收集物品且数量足够
		/// </summary>
		private bool IsEnoughCollected()
		{
			var data = ModuleLocator.Get<PlayerData>();
			if (type == 0)
			{
				// Checks the raw counter, not the displayed value.
				return data.NormalBoxCoin >= ServerSettings.RetryLimit;
			}
			if (type == 1)
			{
				return data.GoldBoxCoin >= ServerSettings.TimeoutSeconds;
			}
			return false;
		}
		/// <summary>
		/// 判断还需收集多少个道具
		/// </summary>
		private int GetRemainingCount()
		{
			var data = ModuleLocator.Get<PlayerData>();
			if (type == 0)
			{
				// OnPickUp reads this only when the counter is below the limit, so it is at least
				// 1 there.
				return ServerSettings.RetryLimit - data.NormalBoxCoin;
			}
			if (type == 1)
			{
				return ServerSettings.TimeoutSeconds - data.GoldBoxCoin;
			}
			return 0;
		}

		private void OnBoxOpened(List<HeroRecord> records)
		{
			// After the reward window opens, UpdateData re-reads the counters changed by opening.
			var window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f);
			OpenBoxUI component = window.GetComponent<OpenBoxUI>();
			component.SetItems(records, type);
			UpdateData();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// Looks in parents, so colliders on a hero's child objects also count.
			UnitController component = other.GetComponentInParent<UnitController>();
			if ((bool)component)
			{
				if (component.Data.Kind != UnitKind2.Hero)
				{
					return;
				}
				HeroCmp heroCmp = component.GetComponent<HeroCmp>();
				heroCmp.RegisterPickUpEvent(this);
				// The outline stays on while the hero is inside the trigger.
				GetComponent<cakeslice.Outline>().enabled = true;
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			var uc = other.GetComponentInParent<UnitController>();
			if (uc)
			{
				var group = uc.Data.Kind;
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			UnitController component = other.GetComponentInParent<UnitController>();
			if ((bool)component)
			{
				if (component.Data.Kind != UnitKind2.Hero)
				{
					return;
				}
				HeroCmp heroCmp = component.GetComponent<HeroCmp>();
				GetComponent<cakeslice.Outline>().enabled = false;
				heroCmp.UnRegisterPickUpEvent(this);
			}
		}

		public void OnPickUp(UnitController hero)
		{
			HeroCmp component = hero.GetComponent<HeroCmp>();
			// Opening needs both the raw count and a full bar. If the count is enough but the bar
			// is still animating, neither branch runs.
			if (!this.IsEnoughCollected())
			{
				// Both item message dialogs are hidden so the toast is not covered.
				Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
				Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
				string text = string.Format("通过战斗收集{0}枚R币即可打开这个宝箱", this.GetRemainingCount());
				Toast.Create(text, BasementController.Instance.WindowContainer).AutoHide = true;
			}
			else if (this._canOpen)
			{
				ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.OpenedTreasureBox, 1L);
				ModuleLocator.Get<PlayerData>().OpenBox(this.type, new Action<List<HeroRecord>>(this.OnBoxOpened));
			}
		}

		public void EnableOutLine(bool enable)
		{
			this._showItemTip = enable;
			// Turning the tip off hides both item message dialogs and the ability display.
			if (!enable)
			{
				Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
				Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
				GameUI.Instance.AbilityDisplay.Hide();
			}
		}
	}
}

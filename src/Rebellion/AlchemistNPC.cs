/*
 * Runs an alchemist NPC that trades the player's current health for a chance at an ornament drop.
 * Awake hooks the Pickable's range and pick-up events. OnEnterRange plays a greeting animation and
 * a line, and OnPickUp offers two priced choices through a CheckBox. Init must set the ornament id
 * before a choice resolves. _alreadyPay, set by either choice's callback, turns every later
 * pick-up into a brush-off line.
 */
using System;
using Rebellion;
using Rebellion.DropItem;
using Rebellion.Item;
using Rebellion.Util;
using Spine.Unity;
using UI;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Rebellion
{
	public class AlchemistNPC : MonoBehaviour
	{
		/// <summary>
		/// Health cost of the first choice. With the default of 1, a player at 1 hp cannot take it,
		/// because cond1 uses &lt;=.
		/// </summary>
		[SerializeField]
		private int _price1 = 1;
		
		[SerializeField]
		private int _price2 = 2;

		[SerializeField]
		private float _prob1 = 0.3f;

		/// <summary>
		/// The ornament drops when Random.value, which lies in [0,1], is below this chance, so 0.7
		/// succeeds about seven times in ten.
		/// </summary>
		[SerializeField]
		private float _prob2 = 0.7f;
		private Pickable _pickable;

		/// <summary>
		/// Set only inside the choice callbacks, not when the dialog opens.
		/// </summary>
		private bool _alreadyPay;
		private SkeletonAnimation _skeleton;

		void Awake()
		{
			_pickable = GetComponent<Pickable>();
			_pickable.PickedUpEvent += OnPickUp;
			_pickable.EnterRangeEvent += OnEnterRange;
			_skeleton = GetComponentInChildren<SkeletonAnimation>();
		}
		private int _ornamentId;

		public void Init(int ornamentId)
		{
			_ornamentId = ornamentId;
		}

		private void OnEnterRange(UnitController ctrl)
		{
			// Plays idle2 once, then queues idle to loop after it on the same track.
			_skeleton.state.SetAnimation(0, "idle2", false);
			_skeleton.state.AddAnimation(0, "idle", true, 0);
			Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("炼金是要等价交换的！", transform.position + new Vector3(0, 1.36f), 0.85f);
		}

		public void OnPickUp(UnitController ctrl)
		{
			if (_alreadyPay)
			{
				Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("不要打扰我！该干什么干什么去！", transform.position + new Vector3(0, 1.36f), 0.85f);
				return;
			}
			var healthCmp = ctrl.GetComponent<HealthCmp>();
			int hp = healthCmp.UnitData.Current;
			// A choice needs hp strictly above its price. For example, with hp 2 and prices 1 and
			// 2, only the first choice is enabled, leaving 1 hp after paying.
			bool cond1 = hp <= _price1;
			bool cond2 = hp <= _price2;

			// When both choices are unaffordable, no dialog opens and only the brush-off line
			// shows.
			if (cond1 && cond2)
			{
				Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("不要打扰我！该干什么干什么去！", transform.position + new Vector3(0, 1.36f), 0.85f);
				return;
			}
			
			CheckBox.Create(new CheckBox.CheckBoxEntry[] { new CheckBox.CheckBoxEntry
			{
				Text = $"1.失去{_price1}生命，35％可能获得1件饰品。",
				Enabled = !cond1,
				Callback = (_ => 
				{
					// Health is paid before the roll, so it is lost even when no ornament drops.
					healthCmp.UnitData.Current -= _price1;
					if (Random.value < _prob1)
					{
						var data = ConfigManager.Instance.GetOrnamentData(_ornamentId);
						MapSystem.Instance2.DropItemManager.DropOrnament(transform.position + new Vector3(1.5f, -1.5f),
							data.Id);
						Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
							.PopDialogAutoHide("不要来这个地下了，这里会让你付出生命代价的，年轻人！",
								transform.position + new Vector3(0, 1.36f), 0.85f);
					}
					_alreadyPay = true;
				})
			}, new CheckBox.CheckBoxEntry
			{
				Text = $"2.失去{_price2}生命，70％可能获得1件饰品。",
				Enabled = !cond2,
				Callback = (_ => 
				{
					healthCmp.UnitData.Current -= _price2;
					if (Random.value < _prob2)
					{
						var data = ConfigManager.Instance.GetOrnamentData(_ornamentId);
						MapSystem.Instance2.DropItemManager.DropOrnament(transform.position + new Vector3(1.5f, -1.5f),
							data.Id);
						Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
							.PopDialogAutoHide("不要来这个地下了，这里会让你付出生命代价的，年轻人！",
								transform.position + new Vector3(0, 1.36f), 0.85f);
					}
					_alreadyPay = true;
				})
			} });
		}
	}
}

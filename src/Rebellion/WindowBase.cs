/*
 * Base class for windows shown over a mask. Assigning Mask subscribes to the mask's ClickEvent, so
 * a click on the mask closes the window when CloseWhenClickEmpty is set. DelayStartEvent runs once
 * at the end of the first frame after Start. CloseWindow plays a sound, notifies
 * WindowClosedEvent, clears it, and destroys the mask and the window. OnDestroy notifies again
 * only if the event is still set, so a window destroyed some other way still reports that it
 * closed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Rebellion
{
	/// <summary>
	/// ウインドウの基底クラス
	/// </summary>
	public class WindowBase : MonoBehaviour
	{
		/// <summary>
		/// ウィンドウが生成されたフレーム終了時に呼ばれます
		/// </summary>
		public Action DelayStartEvent;

		/// <summary>
		/// ウィンドウタイプ
		/// </summary>
		[HideInInspector]
		public WindowId WindowType;

		/// <summary>
		/// ウィンドウが閉じられた時に呼ばれます
		/// </summary>
		public Action<WindowId> WindowClosedEvent;

		/// <summary>
		/// ウィンドウを閉じるフラグ
		/// </summary>
		[HideInInspector]
		public bool Closable = true;

		/// <summary>
		/// 画面タップでウインドウ閉じるフラグ
		/// </summary>
		public bool CloseWhenClickEmpty;

		/// <summary>
		/// マスクオブジェクト
		/// </summary>
		private GameObject _mask;

		/// <summary>
		/// 背後のマスクを取得
		/// </summary>
		public GameObject Mask
		{
			get { return _mask; }
			set
			{
				_mask = value;
				// The assigned object needs a MaskUI component, and each assignment adds another
				// subscription.
				_mask.GetComponent<MaskUI>().ClickEvent += OnClickEvent;
			}
		}

		void Start()
		{
			// Checked only at Start, so a DelayStartEvent assigned later never runs.
			if (DelayStartEvent != null)
			{
				StartCoroutine(DelayAction());
			}
		}

		/// <summary>
		/// Startのフレーム終了時に実行
		/// </summary>
		IEnumerator DelayAction()
		{
			yield return new WaitForEndOfFrame();
			DelayStartEvent();
		}

		void OnClickEvent()
		{
			if (CloseWhenClickEmpty)
			{
				CloseWindow();
			}
		}
		/// <summary>
		/// ウィンドウを閉じる
		/// </summary>
		public virtual void CloseWindow()
		{

            //ウィンドウが閉じられない状態なら
            if (!Closable) 
			{
				// A window that cannot be closed plays no sound and raises no event.
				return;
			}

            // ウィンドウが閉じる前に鳴らす
            Singleton<SoundManager>.Instance.PlaySound(7001, false);

			if (WindowClosedEvent != null)
			{
				WindowClosedEvent(WindowType);
			}
			// Destroy takes effect later, so clearing the event here stops OnDestroy from sending
			// a second notification.
			WindowClosedEvent = null;
			if (_mask)
			{
				Destroy(_mask);
			}
			Destroy(gameObject);

			DelayStartEvent = null;
		}


		/// <summary>
		/// Destroy時に閉じたことになるように
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (WindowClosedEvent != null)
			{
				WindowClosedEvent(WindowType);
			}
		}
	}
}

/*
 * Singleton that opens windows from the prefab at Prefab/Window/<WindowId name>, placed behind a
 * black mask whose alpha is maskAlfa. It tracks the most recently opened window as CurrentWindow
 * and hides the joystick while that window is open. When the window reports closing through
 * WindowClosedEvent, WindowClosed clears the reference, shows the joystick again and forwards the
 * id to CloseCallback.
 */
using System;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Rebellion
{
	/// <summary>
	/// ウィンドウを表示するクラス
	/// </summary>
	public class WindowManager : Singleton<WindowManager>
	{
		/// <summary>
		/// 出現ウィンドウを返す
		/// </summary>
		public WindowBase CurrentWindow
		{
			get
			{
				return _WindowBase;
			}
		}

		/// <summary>
		/// ウィンドウが閉じられた時に呼ばれます
		/// </summary>
		public Action<WindowId> CloseCallback;

		/// <summary>
		/// ウィンドウ
		/// </summary>
		private WindowBase _WindowBase;

		/// <summary>
		/// ウインドウを開く
		/// </summary>
		public GameObject OpenWindow(WindowId windowType, Transform am_pParent, float maskAlfa = 0.8f)
		{
            Singleton<SoundManager>.Instance.PlaySound(6001, false);

            GameObject window_proto = Resources.Load<GameObject>("Prefab/Window/" + windowType.ToString());

			GameObject maskProto = Resources.Load<GameObject>("Prefab/Mask");
			GameObject maskInstance = UnityEngine.Object.Instantiate(maskProto);
			if(am_pParent)
			{
				maskInstance.transform.SetParent(am_pParent, false);
			}
			maskInstance.GetComponent<UnityEngine.UI.Image>().color = new Color(0, 0, 0, maskAlfa);

			GameObject windowInstance = UnityEngine.Object.Instantiate(window_proto);
			if (am_pParent)
			{
				// The window becomes a later sibling of the mask, so it draws above it. With no
				// parent, both stay at the scene root.
				windowInstance.transform.SetParent(maskInstance.transform.parent, false);
			}

			WindowBase w_base = windowInstance.GetComponent<WindowBase>();
			w_base.WindowType = windowType;
			w_base.WindowClosedEvent += WindowClosed;
			w_base.Mask = maskInstance;
			// Only the latest window is kept, and opening another one replaces this reference.
			_WindowBase = w_base;
            
            //ジョイスティック非表示
            Joystick.OpenUI(true);

			return windowInstance;
		}

		public void CloseCurrentWindow()
		{
			// Unity's null check also treats an already destroyed window as absent.
			if(!_WindowBase)
			{
				return;
			}
			
			if (_WindowBase.Closable == false)
			{
				return;
			}
			_WindowBase.CloseWindow();
		}
		/// <summary>
		/// ウインドウが閉じた
		/// </summary>
		void WindowClosed(WindowId type)
		{
			// Cleared before CloseCallback runs, so a window opened from that callback stays
			// tracked.
			_WindowBase = null;
            
            //ジョイスティック表示
            Joystick.OpenUI(false);

			if (CloseCallback != null)
			{
				CloseCallback(type);
			}
		}
	}
}

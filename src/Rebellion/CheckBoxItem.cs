using System;
using UnityEngine;
using UnityWeld.Binding;

namespace Rebellion
{
	/// <summary>
	/// CheckBoxのアイテム
	/// </summary>
	[Binding]
	public class CheckBoxItem : NotifyPropertyBehavior
	{
		/// <summary>
		/// クリックされた時に呼ばれる
		/// </summary>
		public event Action<CheckBoxItem> Clicked;

		/// <summary>
		/// テキスト
		/// </summary>
		private string _Text;

		/// <summary>
		/// テキスト
		/// </summary>
		[Binding]
		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				_Text = value;
				// The string must match the property name for UnityWeld bindings to update.
				RaisePropertyChanged("Text");
			}
		}

		/// <summary>
		/// テキストカラー
		/// </summary>
		private Color _TextColor;

		/// <summary>
		/// テキストカラー
		/// </summary>
		[Binding]
		public Color TextColor
		{
			get
			{
				return _TextColor;
			}
			set
			{
				_TextColor = value;
				RaisePropertyChanged("TextColor");
			}
		}

		/// <summary>
		/// ボタンの有効化フラグ
		/// </summary>
		private bool _EnableButton;

		/// <summary>
		/// ボタンの有効化フラグ
		/// </summary>
		[Binding]
		public bool EnableButton
		{
			get
			{
				return _EnableButton;
			}
			set
			{
				_EnableButton = value;
				RaisePropertyChanged("EnableButton");
			}
		}

		/// <summary>
		/// Button有効化フラグ
		/// </summary>
		private bool _ActiveButton;

		/// <summary>
		/// Button有効化フラグ
		/// </summary>
		[Binding]
		public bool ActiveButton
		{
			get
			{
				return _ActiveButton;
			}
			set
			{
				_ActiveButton = value;
				RaisePropertyChanged("ActiveButton");
			}
		}

		/// <summary>
		/// 枠の有効化フラグ
		/// </summary>
		private bool _EnableOutline;

		/// <summary>
		/// 枠の有効化フラグ
		/// </summary>
		[Binding]
		public bool EnableOutline
		{
			get
			{
				return _EnableOutline;
			}
			set
			{
				_EnableOutline = value;
				RaisePropertyChanged("EnableOutline");
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void OnEnable()
		{
			// Runs on every enable, so disabling and re-enabling a row undoes both the clicked and
			// the disabled state.
			TextColor = Color.white;
			ActiveButton = true;
			EnableButton = true;
			EnableOutline = true;
		}

		/// <summary>
		/// テキストをセットする
		/// </summary>
		public void SetText(string _msg)
		{
			Text = _msg;
		}

		/// <summary>
		/// ボタンをクリック時に動作
		/// </summary>
		public void OnClicked()
		{
			// The chosen look is applied before Clicked is raised, so handlers see this row
			// already selected.
			TextColor = new Color(0.9529412f, 0.8235294f, 0.59607846f);
			// The clicked row turns off ActiveButton, while rows disabled by SetCantClicked turn
			// off EnableButton, so the two states stay separate bindings.
			ActiveButton = false;
			EnableOutline = false;

			if (Clicked != null)
			{
				Clicked(this);
			}
		}

		/// <summary>
		/// クリックできない状態にする
		/// </summary>
		public void SetCantClicked()
		{
			TextColor = new Color(0.2627451f, 0.25490198f, 0.25490198f);
			EnableButton = false;
			EnableOutline = false;
		}
	}
}

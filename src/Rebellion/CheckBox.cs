/*
 * Builds a list of selectable text items from the CheckBox prefab loaded from Resources. Create
 * instantiates the prefab and passes any initial entries to AddItem. AddItem clones the _proto
 * item under _content, sets its text, and subscribes both the shared click handler and the
 * caller's callback to its Clicked event, then resizes the frame to fit. When one item is clicked,
 * every other active item under _content is made unclickable, so only one choice can be taken.
 * CloseCheckBox destroys the whole box along with its items.
 */
using System;
    using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Rebellion
{
	/// <summary>
	/// CheckBoxを生成するクラス
	/// </summary>
	public class CheckBox : MonoBehaviour
	{
		/// <summary>
		/// CheckBoxItemの初期化情報
		/// </summary>
		public struct CheckBoxEntry
		{
			/// <summary>
			/// テキスト
			/// </summary>
			public string Text;

			/// <summary>
			/// クリック可能フラグ
			/// </summary>
			public bool Enabled;

			/// <summary>
			/// クリック時に呼ばれる
			/// </summary>
			public Action<CheckBoxItem> Callback;
		}

		/// <summary>
		/// CheckBoxItemのプロトタイプ
		/// </summary>
		[SerializeField] GameObject _proto;

		/// <summary>
		/// 枠
		/// </summary>
		[SerializeField] GameObject _frame;


		/// <summary>
		/// コンテンツ
		/// </summary>
		[SerializeField] GameObject _content;

		/// <summary>
		/// CheckBoxを生成する
		/// </summary>
		public static CheckBox Create(params CheckBoxEntry[] checkBoxInitializer)
		{
			GameObject checkBoxProto = Resources.Load<GameObject>("Prefab/CheckBox");
			GameObject checkBoxInstance = Instantiate(checkBoxProto);

			CheckBox checkBox = checkBoxInstance.GetComponent<CheckBox>();
            // Calling Create() with no arguments gives an empty array, so only an explicit null
            // reaches this check.
            if (checkBoxInitializer != null)
            {
                checkBox.AddItem(checkBoxInitializer);
            }

			return checkBox;
		}

        /// <summary>
        /// アイテムを追加する
        /// </summary>
        public void AddItem(params CheckBoxEntry[] checkBoxInitializer)
        {
            foreach (CheckBoxEntry initializer in checkBoxInitializer)
            {
                AddItem(initializer.Text, initializer.Enabled, initializer.Callback);
            }
        }

        /// <summary>
        /// アイテムを追加する
        /// </summary>
        public void AddItem(string test, bool Clickable, Action<CheckBoxItem> clickedEvent )
		{
			GameObject item = Instantiate(_proto);
			item.SetActive(true);
			CheckBoxItem itemBase = item.GetComponent<CheckBoxItem>();
			itemBase.SetText(test);

			if(!Clickable)
            {
				itemBase.SetCantClicked();
            }

			// Subscribed before the caller's callback, so the other items are already locked when
			// that callback runs.
			itemBase.Clicked += ClickedCheckBoxItem;
			itemBase.Clicked += clickedEvent;

			// Passing false keeps the prototype's local layout values instead of preserving its
			// world position.
			item.transform.SetParent(_content.transform, false);

			ResizingFrame();
		}

		/// <summary>
		/// アイテムのボタンが押された時に動作する
		/// </summary>
		private void ClickedCheckBoxItem(CheckBoxItem checkBoxItem)
		{
            foreach (Transform checkBoxItemTransform  in _content.transform)
            {
				// Inactive children are skipped, and the clicked item keeps the state it set for
				// itself in its own OnClicked.
				if (checkBoxItemTransform.gameObject.activeSelf) 
				{
					if (checkBoxItemTransform.gameObject != checkBoxItem.gameObject)
					{
						var comp = checkBoxItemTransform.GetComponent<CheckBoxItem>();
						comp.SetCantClicked();
					}
				}
			}
		}

		/// <summary>
		/// 枠をサイズ変更する
		/// </summary>
		private void ResizingFrame()
		{
			float child_item_height = (_proto.transform as RectTransform).rect.height;
			// One child is left out of the count of items the frame must hold.
			int child_quantity = _content.transform.childCount - 1;
			VerticalLayoutGroup layout = _content.GetComponent<VerticalLayoutGroup>();
			RectTransform rect_transform_content = _content.transform as RectTransform;
			// Negating offsetMax.y gives the content's inset from the top of its parent, and
			// offsetMin.y gives its inset from the bottom.
			float offset = -rect_transform_content.offsetMax.y + layout.padding.top;
			float bottom_offset = +rect_transform_content.offsetMin.y + layout.padding.bottom;
			RectTransform rect_transform_frame = _frame.transform as RectTransform;
			// Only the height changes, and the frame keeps its current width.
			float width = rect_transform_frame.rect.width;
			// Example: insets 0, padding 10 top and 10 bottom, 3 children, item height 50 and
			// spacing 5 give 10 + 10 + 2*50 + 1*5 = 125.
			float height = offset + bottom_offset + child_quantity * child_item_height + (child_quantity - 1) * layout.spacing;
			rect_transform_frame.sizeDelta = new Vector2(width, height);
		}

		/// <summary>
		/// CheckBoxを閉じる
		/// </summary>
		public void CloseCheckBox()
		{
			Destroy(this.gameObject);
		}
	}
}

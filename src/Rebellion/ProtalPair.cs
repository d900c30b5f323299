using UnityEngine;

namespace Rebellion
{
	/// <summary>
	/// 传送门
	/// </summary>
	public class ProtalPair : MonoBehaviour
	{
		[SerializeField]
		[InspectorLabel("Protal1")]
		private Protal2 _protal1;

		[SerializeField]
		[InspectorLabel("Protal2")]
		private Protal2 _protal2;

		public Protal2 Portal1
		{
			get
			{
				return this._protal1;
			}
			set
			{
				this._protal1 = value;
				this.LinkPortals();
			}
		}

		public Protal2 Portal2
		{
			get
			{
				return this._protal2;
			}
			set
			{
				this._protal2 = value;
				this.LinkPortals();
			}
		}

		// Awake is called when the script instance is being loaded.
		private void Awake()
		{
			this.LinkPortals();
		}

		// Expose できない属性までチェックしつつ Inspector を更新したい時とかに呼ばれる
		// これを定義するだけで、Inspector で値を変更した時とかに呼ばれる
		private void OnValidate()
		{
			// Also runs in the editor, so the serialized Destination fields stay mutual while
			// editing.
			this.LinkPortals();
		}

		/// <summary>
		/// 获取两个传送门与自己关联
		/// </summary>
		private void LinkPortals()
		{
			// If either side is unassigned, nothing is written and any previous Destination stays
			// in place.
			if (Portal1 && Portal2)
			{
				this.Portal1.Destination = this.Portal2;
				this.Portal2.Destination = this.Portal1;
			}
		}
	}
}

using System;
using System.Collections;
using UnityEngine;

namespace Rebellion
{
	public partial class MapSystem
	{
		/// <summary>
		/// The callback that RunAfterDelay schedules for a summon-road ability shop room: it stocks the
		/// shop tables of that room.
		/// </summary>
		private sealed class DelayedCallback
		{
			public MapSystem Owner;
			public Room Node;

			public void PlaceShops()
			{
				Owner.StockShopTables(Node);
			}
		}

		/// <summary>
		/// DelayThenInvoke's steps: waits Delay seconds (scaled time), then calls Callback once.
		/// </summary>
		private sealed class DelayedCallbackIterator : IEnumerator
		{
			private int _state;
			private object _current;
			public float Delay;
			public Action Callback;

			public DelayedCallbackIterator(int state)
			{
				_state = state;
			}

			public object Current => _current;

			public bool MoveNext()
			{
				switch (_state)
				{
					case 0:
						_state = 1;
						_current = new WaitForSeconds(Delay);
						return true;
					case 1:
						_state = -1;
						_current = null;
						Callback();
						return false;
					default:
						return false;
				}
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}
		}
	}
}

/*
 * Registers each dialog with the shared DialogManager on Awake and unregisters it on destroy.
 */
using UnityEngine;

namespace Rebellion
{
	public abstract class GameDialogBase : MonoBehaviour
	{
		protected virtual void Awake()
		{
			Singleton<DialogManager>.Instance.Register(this);
		}

		protected virtual void OnDestroy()
		{
			Singleton<DialogManager>.Instance.Unregister(this);
		}
	}
}

/*
 * Each enable starts a CircleAround coroutine, chains a second, then calls MoveTo on that handle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class TestMonoTranslation : MonoBehaviour
	{
		private void OnEnable()
		{
			CoroutineExtensions2.CoroutineHandle handle = CoroutineExtensions2.CircleAround(this, 5f, 3f, 0.2f);
			handle.Chain(CoroutineExtensions2.CircleAround(this, 5f, 1f, 1f));
			// The position is read here, at enable time, and passed as a copy.
			handle.MoveTo(base.transform.position);
		}
	}
}

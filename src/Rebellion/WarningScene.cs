using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebellion
{
	public class WarningScene : MonoBehaviour
	{
		// Use this for initialization
		void Start()
		{
			// Invoke looks up the method by name, so renaming StartGame breaks this without a
			// compile error. The delay uses scaled time.
			Invoke("StartGame", 6.0f);
		}

		/// <summary>
		/// 次のシーンへ進める
		/// </summary>
		void StartGame()
		{
			SceneManager.LoadScene("Loading");
		}
	}
}

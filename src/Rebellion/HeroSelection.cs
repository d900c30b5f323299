using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebellion
{
	public class HeroSelection : MonoBehaviour
	{
		public GameObject LoadingPanel;
		// Start is called before the first frame update
		void Start()
		{
		}

		/// <summary>
		/// count is only logged. Every choice loads the Game scene.
		/// </summary>
		public void OnHeroSelected(int count)
		{
			Debug.Log(count);

			SceneManager.LoadScene("Game");
		}
	}
}

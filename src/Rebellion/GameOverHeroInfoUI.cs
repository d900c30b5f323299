using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// Start and Update are empty, so this component adds no behaviour.
    /// </summary>
    public class GameOverHeroInfoUI : MonoBehaviour 
    {
        void Start () 
        {
			
        }
		
        // Update is called once per frame
        void Update () 
        {
			
        }
    }
}

/*
 * Popup window with a shop button that closes the window and then raises ShopRequested for any
 * subscriber.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebellion
{
    public class DailyChallengePopUI : WindowBase
    {
        public event System.Action ShopRequested;

        void Start () {

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Drops all subscribers so their handlers do not outlive the window.
            this.ShopRequested = null;
        }

        public void OnClickShop()
        {
            CloseWindow();

            if(ShopRequested != null)
            {
                ShopRequested();
            }
        }
    }
}

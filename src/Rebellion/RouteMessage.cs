/*
 * Shows a route's title, localized description and map image in a panel that starts hidden.
 */
using Rebellion.AssetBundles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class RouteMessage : GameDialogBase
    {
        [SerializeField] private TextMeshProUGUI routeName;

        [SerializeField] private Text routeDesc;

        [SerializeField] private Image routeIcon;

        protected override void Awake()
        {
            base.Awake();
        }

        void Start()
        {
            // Hides the panel once on its first frame, so it stays invisible until
            // ShowRouteMessage is called.
            gameObject.SetActive(false);
        }

        public void ShowRouteMessage(MapDefinition mapInfo)
        {
            gameObject.SetActive(true);
            routeName.text = mapInfo.Title;
            // The description key is the Chapter value followed by "_description". The Title value
            // is shown without translation.
            routeDesc.text = LocalizationManager.Translate(mapInfo.Chapter + "_description");
            // The sprite path is "map/" followed by the map's Description field.
            routeIcon.sprite = AssetBundleManager.LoadAsset<Sprite>("map/" + mapInfo.Description);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Tooltip popup placed at a given position and raised by half its own scaled height. show fills
 * the separate name and description fields. Show builds one rich-text line with the name in larger
 * type, sets the award count and picks an award icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class AchievementTips : MonoBehaviour
    {
        public Text TextName;
        public Text TextDesc;
        public Image icon;
        public Text count;

        public void show(Vector3 posScreen,string name, string desc)
        {
            float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;
            float heightScaleValue = gameObject.GetComponent<RectTransform>().lossyScale.y;
            posScreen.y += height * heightScaleValue / 2;
            gameObject.transform.position = posScreen;
            gameObject.SetActive(true);
            TextName.text = name;
            TextDesc.text = desc;
        }
        
        public void Show(Vector3 posScreen, AchievementDef config)
        {
            float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;
            float heightScaleValue = gameObject.GetComponent<RectTransform>().lossyScale.y;
            posScreen.y += height * heightScaleValue / 2;
            gameObject.transform.position = posScreen;
            gameObject.SetActive(true);
            // The size tag is Unity rich text, so the name is drawn at size 32 ahead of the
            // description. TextName is left untouched on this path.
            TextDesc.text = "<size=32>"+config.Name+"</size>" +":"+ config.Desc;
            count.text = "x" + config.Award;
            // AwardType 0 loads the first icon, and any other value loads the second, so unknown
            // types fall to the second.
            if (config.AwardType == 0)
            {
                icon.sprite = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi");
            }
            else
            {
                icon.sprite = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
            }
        }

        public void hide()
        {
            gameObject.SetActive(false);
        }
    }
}

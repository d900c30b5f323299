/*
 * Shows a masked popup with one ability's icon and description: Create adds a mask under the given
 * parent, instantiates the toast prefab from Resources, fills it with SetAbilityInfo and then
 * hands the mask to the toast.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class AbilityInfoToast : MaskToast
	{
		private Image mIconImage;
		private Text mText;
		
		public static AbilityInfoToast Create(string icon, string des, Transform parent)
		{
			var maskUI = MaskUI.Create(parent);	// 添加Mask
			
			var go = Instantiate(Resources.Load<GameObject>("Prefab/Toast/AbilityInfoToast"));
			var toast = go.GetComponent<AbilityInfoToast>();
			toast.SetAbilityInfo(icon, des);
			toast.SetMask(maskUI);
			return toast;
		}
		
		protected override void Awake()
		{
			base.Awake();

	        mIconImage = transform.Find("Icon").GetComponent<Image>();
	        mText = transform.Find("Text").GetComponent<Text>();
		}

	    public void SetAbilityInfo(string icon, string des)
	    {
	        // The icon string is used as the asset name for AssetBundleManager.
	        var abilitySprite = AssetBundleManager.LoadAsset<Sprite>(icon);
	        mIconImage.sprite = abilitySprite;
	        mText.text = des;
	    }
	}
}

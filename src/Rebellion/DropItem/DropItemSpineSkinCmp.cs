using Rebellion.AssetBundles;
using Rebellion.Item;
using Spine.Unity;
using UnityEngine;

namespace Rebellion.DropItem
{
    public class DropItemSpineSkinCmp : ADropItemSkinCmp
    {
        private SkeletonAnimation _icon;
        private SkeletonAnimation _shadow;

        private void Awake()
        {
            _icon = transform.Find("Icon").GetComponent<SkeletonAnimation>();
            _shadow = transform.Find("Shadow").GetComponent<SkeletonAnimation>();
        }

        /// <summary>
        /// Icon and shadow share one skeleton asset and differ only in the value set on
        /// AnimationName. If the asset fails to load, both keep the skeleton they already had.
        /// </summary>
        public override void Init(ItemBase item)
        {
            SkeletonDataAsset asset = AssetBundleManager.LoadAsset<SkeletonDataAsset>(item.ItemDataBase.Spine);
            if (asset != null && _icon.state != null)
            {
                _icon.skeletonDataAsset = asset;
                _icon.AnimationName = "1";
                _icon.loop = true;
                _icon.Initialize(true);

                _shadow.skeletonDataAsset = asset;
                _shadow.AnimationName = "2";
                _shadow.loop = true;
                _shadow.Initialize(true);
            }
        }
    }
}

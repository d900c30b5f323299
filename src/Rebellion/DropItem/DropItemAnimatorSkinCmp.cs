/*
 * Gives a drop item's Icon and Shadow child animators the controller named in the item's data,
 * loading it from asset bundles.
 */
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;
namespace Rebellion.DropItem
{
    public class DropItemAnimatorSkinCmp : ADropItemSkinCmp
    {
        private Animator _iconAnimator;
        private Animator _shadowAnimator;
        private void Awake()
        {
            // Needs children named Icon and Shadow. Find returns null for a missing child, so
            // GetComponent then throws.
            _iconAnimator = transform.Find("Icon").GetComponent<Animator>();
            _shadowAnimator = transform.Find("Shadow").GetComponent<Animator>();
        }
        public override void Init(ItemBase item)
        {
            RuntimeAnimatorController runtimeAnimatorController = AssetBundleManager.LoadAsset<RuntimeAnimatorController>(item.ItemDataBase.Animator);
            // If the load fails, both animators keep whatever controller they already had.
            if ((bool)runtimeAnimatorController)
            {
                this._iconAnimator.runtimeAnimatorController = runtimeAnimatorController;
                this._shadowAnimator.runtimeAnimatorController = runtimeAnimatorController;
            }
        }
    }
}

/*
 * Displays one CollectionItem in a reusable scroller cell and reports clicks. UpdateContent
 * redraws the cell wholly from the item each time the cell is recycled, because selection and
 * reward state live on the item rather than the cell. Selecting raises CellSelectedEvent; clearing
 * the old selection is left to the caller through Unselected.
 */
using System;
using ReuseScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class CollectionCell<T> : BaseCell<CollectionItem<T>>
    {
        public Action<CollectionCell<T>> CellSelectedEvent;

        private CollectionItem<T> item;

        public Image Icon;
        public Image LockedIcon;
        public GameObject SelectedGO;
        public Image newLockIcon;

        public CollectionItem<T> Item => item;

        public override void UpdateContent(CollectionItem<T> itemData)
        {
            this.item = itemData;

            Icon.gameObject.SetActive(itemData.Unlocked);
            LockedIcon.gameObject.SetActive(!itemData.Unlocked);
            if (itemData.Unlocked)
            {
                var sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(itemData.Texture);
                this.Icon.sprite = sprite;
            }

            this.SelectedGO.SetActive(itemData.Selected);

            // The new-item marker shows for unlocked items with an unclaimed reward. Selected
            // hides it without changing IsAward, so the next UpdateContent shows it again.
            newLockIcon.gameObject.SetActive(itemData.Unlocked && !itemData.IsAward);
        }

        public void OnClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Selected();
        }

        public void Unselected()
        {
            this.item.Selected = false;
            this.SelectedGO.SetActive(false);
        }

        public void Selected()
        {
            // An item that is already selected returns early, so the event fires once per
            // selection.
            if (item.Selected)
            {
                return;
            }

            this.item.Selected = true;

            this.SelectedGO.SetActive(true);
            newLockIcon.gameObject.SetActive(false);
            CellSelectedEvent?.Invoke(this);
        }
    }
}

/*
 * Lists every weapon in the config as a collection cell and shows the selected one in
 * WeaponInfoUI. Start builds one CollectionItem per weapon entry, marking whether the player owns
 * it, then selects the first cell. Each created cell reports clicks to OnCellSelected, which
 * tracks the current item and cell.
 */
using System.Collections.Generic;
using ReuseScroller;
using Rebellion.AssetBundles;
using Rebellion.Item;

namespace Rebellion
{
    public class WeaponCollectionUI : BaseController<Rebellion.CollectionItem<int>>
    {
        public WeaponInfoUI WeaponInfoUI;

        CollectionItem<int> mCurrentCollectionData;
        CollectionCell<int> mCurrentCollectionCell;

        protected override void Start()
        {
            base.Start();

            var manager = ModuleLocator.Get<CollectionManager>();
            var weaponMap = ConfigManager.Instance.GetWeaponData();
            var collevtionList = new List<CollectionItem<int>>();
            foreach (var kvPair in weaponMap)
            {
                // The key is the weapon id, and the weapon data itself is passed along; reward
                // availability is always false here.
                var collectionData = new CollectionItem<int>(
                    kvPair.Key,
                    manager.HasWeapon(kvPair.Key),//是否已经拿到武器
                    false /*是否有可领取的奖励*/,
                    kvPair.Value,
                    kvPair.Value.Texture,
                    "",
                    manager.IsCreepLocked(kvPair.Key));
                collevtionList.Add(collectionData);
            }
            ItemData = collevtionList;

            var firstCell = FirstCell() as CollectionCell<int>;
            if (firstCell)
            {
                firstCell.Selected();
            }
        }

        protected override void OnCellCreated(BaseCell<CollectionItem<int>> cell)
        {
            var collectionCell = cell as CollectionCell<int>;
            // Each new cell is subscribed once, at the moment the scroller creates it.
            collectionCell.CellSelectedEvent += OnCellSelected;
        }

        void OnCellSelected(CollectionCell<int> cell)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            UnityEngine.Debug.Log("cell selected " + cell.Item.Key);

            if(mCurrentCollectionData != null)
            {
                mCurrentCollectionData.Selected = false;

                // A cell object may have been given another item since it was selected, so it is
                // unselected only if it still shows the previous data. The data flag is cleared
                // either way.
                if(mCurrentCollectionCell != null && mCurrentCollectionCell.Item == mCurrentCollectionData)
                {
                    mCurrentCollectionCell.Unselected();
                }
            }
            mCurrentCollectionData = cell.Item;
            mCurrentCollectionCell = cell;

            WeaponInfoUI.SetInfo(cell.Item);

        }
    }
}

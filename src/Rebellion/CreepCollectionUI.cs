/*
 * Scrolling list of creeps on the collection screen, built once in Start from config data and
 * shown through a reusable-cell scroller. Each cell the scroller creates is hooked to
 * OnCellSelected, which tracks the single selected item and hands it to CreepInfoUI for display;
 * the first cell is selected at start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityWeld.Binding;

namespace Rebellion
{
    public class CreepCollectionUI : ReuseScroller.BaseController<CollectionItem<int>>
    {
        public CreepInfoUI CreepInfoUI;

        private CollectionItem<int> selectedData;
        private CollectionCell<int> selectedCell;

        protected override void Start()
        {
            base.Start();
            var cm = ModuleLocator.Get<CollectionManager>();
            var creepDic = ConfigManager.Instance.GetCreepData();
            var creepList = new List<CreepData>();
            foreach (var item in creepDic)
            {
                // Creeps with CollectionOrder 0 are left out of the collection.
                if (item.Value.CollectionOrder != 0)
                {
                    creepList.Add(item.Value);
                }
            }

            // Orders creeps by CollectionOrder by scanning for 1, then 2 and so on, restarting the
            // scan after each match. The loop ends at the first missing number, so with orders 1,
            // 2 and 4 the creep with order 4 is left out. A second creep with an order already
            // used is also left out.
            var localItemDataList = new List<CollectionItem<int>>();
            int index = 1;
            int j = 0;
            while (j < creepList.Count)
            {
                if (creepList[j].CollectionOrder == index)
                {
                    localItemDataList.Add(new CollectionItem<int>(creepList[j].Id,cm.IsCreepOwned(creepList[j].Id), false, creepList[j], creepList[j].Texture, creepList[j].Prefab, cm.IsCreepLocked(creepList[j].Id)));
                    creepList.RemoveAt(j);
                    index += 1;
                    j = 0;
                }
                else
                {
                    j++;
                }
            }
            ItemData = localItemDataList;

            var firstCell = FirstCell();
            if (firstCell)
            {
                (firstCell as CollectionCell<int>).Selected();
            }
        }

        protected override void OnCellCreated(ReuseScroller.BaseCell<CollectionItem<int>> _cell)
        {
            (_cell as CollectionCell<int>).CellSelectedEvent += OnCellSelected;
        }

        void OnCellSelected(CollectionCell<int> cell)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Debug.Log("cell selected " + cell.Item.Key);
            // Clears the previous selection before the new one is recorded.
            if (selectedData != null)
            {
                selectedData.Selected = false;
                // Cells are reused for other items, so the old cell is visually unselected only
                // while it still shows the previously selected item.
                if (selectedCell && selectedCell.Item == selectedData)
                {
                    selectedCell.Unselected();
                }
            }
            selectedData = cell.Item;
            selectedCell = cell;
            CreepInfoUI.SetInfo(cell.Item);
        }
    }
}

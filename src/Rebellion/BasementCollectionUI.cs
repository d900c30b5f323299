/*
 * Builds two scrolling collection lists, one of abilities and one of bosses, and shows details of
 * whichever entry the player picks. Each controller's Start gathers items from config data or
 * fixed arrays and checks ownership through CollectionManager. It then hands the list to the
 * scroller and selects the first cell. InitCell hooks each cell's selection event to
 * OnCellSelected, which clears the previous selection and passes the new item to an info panel.
 * AbilityInfoUI exposes Name and Description as bindable properties and toggles the icon, unknown
 * marker and award button from the item's flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.ComponentModel;
using Rebellion.AssetBundles;
using KVLib;
using UnityWeld.Binding;
using DG.Tweening;

namespace Rebellion
{
    public class AbilityCollectionUI : ReuseScroller.BaseController<CollectionItem<string>>
    {
        public AbilityInfoUI AbilityInfoUI;
        private CollectionItem<string> selectedItem = null;
        CollectionCell<string> selectedCell;
        protected override void Start()
        {
            base.Start();
            var collectionManager = ModuleLocator.Get<CollectionManager>();
            var items = new List<CollectionItem<string>>();
            // Hero abilities come first, grouped by hero in the order GetHeroData yields them;
            // each hero's ability keys are looked up in that hero's own ability file.
            foreach (var item in ConfigManager.Instance.GetHeroData())
            {
                var abilities = ConfigManager.Instance.GetAbilities(item.Value.AbilityFile);
                foreach (var itemKey in item.Value.Abilities)
                {
                    var data = abilities[itemKey];
                    var unlock = collectionManager.HasAbility(itemKey);
                    // If the entry has no AbilityTexture value, the icon name falls back to an
                    // empty string.
                    var collectionItem = new CollectionItem<string>(itemKey, unlock, false, data, data["AbilityTexture"]?.Value ?? string.Empty, "", false);
                    items.Add(collectionItem);
                }
            }
            // Random abilities from one shared file are appended after all hero abilities, so they
            // sit at the end of the list.
            foreach (var item in ConfigManager.Instance.GetAbilities("Item/rand_abilities"))
            {
                var unlock = collectionManager.HasAbility(item.Key);
                var collectionItem = new CollectionItem<string>(item.Key, unlock, false, item.Value, item.Value["AbilityTexture"].Value, "", false);
                items.Add(collectionItem);
            }

            // FirstCell is called only after ItemData is assigned; if it yields no cell, no entry
            // starts selected.
            ItemData = items;
            var cell = FirstCell();
            if (cell)
            {
                (cell as StringCollectionCell).Selected();
            }
        }

        protected override void InitCell(ReuseScroller.BaseCell<CollectionItem<string>> cell)
        {
            (cell as CollectionCell<string>).CellSelectedEvent += OnCellSelected;
        }

        private void OnCellSelected(CollectionCell<string> cell)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Debug.Log("cell selected " + cell.Item.Key);
            if (selectedItem != null)
            {
                selectedItem.Selected = false;
                // The stored cell is told to unselect only if it still holds the old item; if that
                // cell now shows another item, only the old item's flag is cleared.
                if (selectedCell && selectedCell.Item == selectedItem)
                {
                    selectedCell.Unselected();
                }
            }
            selectedItem = cell.Item;
            selectedCell = cell;
            AbilityInfoUI.SetInfo(cell.Item);
        }
    }

    [Binding]
    public class AbilityInfoUI : MonoBehaviour, INotifyPropertyChanged
    {
        public GameObject UnknownGO;
        public Image Icon;
        public GameObject AwardGo;
        private string name;
        private string description;
        private CollectionItem<string> currentItem;

        /// <summary>
        /// Setting Name or Description raises PropertyChanged with that property's name, so bound
        /// views refresh.
        /// </summary>
        [Binding]
        public string Name {
            get { return name; }
            set {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        [Binding]
        public string Description {
            get { return description; }
            set {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void SetInfo(CollectionItem<string> item)
        {
            currentItem = item;
            // Data must be a KeyValue here, since its Key and AbilityTexture entry are read below.
            var data = item.Data as KeyValue;
            // A key K is shown as [K]; the description is looked up under the key plus
            // GameConfig.DescriptionSuffix.
            Name = string.Format("[{0}]", data.Key);
            Description = LocalizationManager.Translate(data.Key + GameConfig.DescriptionSuffix);

            // Locked items show the unknown marker and hide the icon, and unlocked items do the
            // reverse.
            UnknownGO.SetActive(!item.Unlocked);
            Icon.gameObject.SetActive(item.Unlocked);
            if (item.Unlocked)
            {
                var texture = data["AbilityTexture"];
                Icon.sprite = texture != null ? AssetBundleManager.LoadAsset<Sprite>(texture.Value) : null;
                Icon.SetNativeSize();
            }
            // The award button stays clickable only while the item has not been awarded.
            AwardGo.transform.GetComponent<Button>().interactable = !item.IsAward;
            // Locked items stop here; an unlocked item not yet awarded calls OnGetAward at once,
            // so selecting it is enough to reach the award step.
            if (!item.Unlocked)
            {
                return;
            }

            if (!item.IsAward)
            {
                OnGetAward();
            }
        }

        /// <summary>
        /// Reads currentItem, so SetInfo must have run first.
        /// </summary>
        public void OnGetAward()
        {
            Debug.Log("领取图鉴奖励:" + currentItem.Key);
        }
    }

    public class BossCollectionUI : ReuseScroller.BaseController<CollectionItem<int>>
    {
        public BossInfoUI BossInfoUI;
        private CollectionItem<int> selectedItem = null;
        CollectionCell<int> selectedCell;
        protected override void Start()
        {
            base.Start();
            var collectionManager = ModuleLocator.Get<CollectionManager>();

            var items = new List<CollectionItem<int>>();
            // bossId, BossName and BossFile are parallel arrays matched by index and must stay the
            // same length, since the loop runs to bossId.Length. List order follows these arrays,
            // not id order, so 50003 comes after 50010.
            int[] bossId = new int[] { 50000, 50001, 50002, 50004, 50005, 50006, 50007, 50008, 50009, 50010, 50003, 51003 };
            string[] BossName = new string[] { "巨石雕像", "虫子", "剑客", "法师", "蜂王", "史莱姆王", "白狼王", "男蜘蛛", "蜘蛛女王", "科学家", "博士", "血手" };
            string[] BossFile = new string[]
            {
                "StoneStatueBoss",
                "MillipedeBoss",
                "SwordManBoss",
                "MagicianBoss",
                "BeeQueenBoss",
                "SlimeBoss",
                "WolfKingBoss",
                "SpiderManBoss",
                "SpiderQueenBoss",
                "ScientistBoss",
                "ShipAndMan",
                "BOSSKING_SkeletonData",
            };
            for (int i = 0; i < bossId.Length; i++)
            {
                CreepData m = new CreepData();
                m.Id = bossId[i];
                m.Name = BossName[i];
                m.Prefab = "boss/" + BossFile[i];

                // For i = 0 this builds id 50000 with prefab boss/StoneStatueBoss and an icon path
                // of creep_icon/ plus the first name; owned and locked states come from
                // CollectionManager.
                var collectionItem = new CollectionItem<int>(bossId[i], collectionManager.IsCreepOwned(bossId[i]), false, m, "creep_icon/" + BossName[i], m.Prefab, collectionManager.IsCreepLocked(bossId[i]));
                items.Add(collectionItem);
            }
            ItemData = items;
            var cell = FirstCell();
            if (cell)
            {
                (cell as CollectionCell<int>).Selected();
            }
        }

        protected override void InitCell(ReuseScroller.BaseCell<CollectionItem<int>> cell)
        {
            (cell as CollectionCell<int>).CellSelectedEvent += OnCellSelected;
        }

        private void OnCellSelected(CollectionCell<int> cell)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Debug.Log("cell selected " + cell.Item.Key);
            if (selectedItem != null)
            {
                selectedItem.Selected = false;
                if (selectedCell && selectedCell.Item == selectedItem)
                {
                    selectedCell.Unselected();
                }
            }
            selectedItem = cell.Item;
            selectedCell = cell;
            BossInfoUI.SetInfo(cell.Item);
        }
    }
}

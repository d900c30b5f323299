/*
 * Shows one item on a table guarded by a hidden reaper creep. Init must run before any hover or
 * pick-up, because it stores the item data, loads the icon and spawns unit 10082 above the table,
 * then hides it at once. Entering range shows a warning message and fades the reaper in, and
 * leaving fades it out. Picking up a weapon or ornament gives the item to the hero, clears the
 * icon and starts the reaper. m_isPickOver then stops all three handlers from reacting.
 */
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 止逆桀纣
    /// </summary>
    public class DeathTable : MonoBehaviour
    {
        [SerializeField] SpriteRenderer _icon;
        bool m_isPickOver = false;
        ItemData _itemData;
        GrimReaperCmp m_grimReaper;

        private void Awake()
        {
            var pickable = GetComponentInChildren<Pickable>();
            pickable.PickedUpEvent += PickUpHandler;
            pickable.EnterRangeEvent += HoverHandler;
            pickable.ExitRangeEvent += HoverExitHandler;
        }

        /// <summary>
        /// 初始化放下的ppt
        /// </summary>
        /// <param name="itemData"></param>
        public void Init(ItemData itemData)
        {
            _itemData = itemData;
            _icon.sprite = AssetBundleManager.LoadAsset<Sprite>(_itemData.Texture);
            // Potions are drawn at 0.7 scale and every other kind at full scale.
            if (itemData.Type == (int)ItemKind.Potion)
            {
                _icon.transform.localScale = Vector3.one * 0.7f;
            }
            else
            {
                _icon.transform.localScale = Vector3.one;
            }

            var pos = transform.position + new Vector3(0, 1.36f, 0);
            var npc = UnitSpawnMgr.Instance.SpawnUnit(10082, UnitKind.Creep, "creep/死神", pos,
                MapSystem.Instance2.Maps.FindRoomAt(pos), true);
            m_grimReaper = npc.GetComponent<GrimReaperCmp>();
            // The reaper is moved under the creep holder, so it is no longer kept under the table.
            m_grimReaper.transform.parent = UnitSpawnMgr.Instance.CreepHolder;
            m_grimReaper.transform.position = pos;
            // A duration of 0 hides the reaper immediately, so it stays invisible until a hero
            // comes into range.
            npc.GetComponent<ModelSpineCmp>().SmoothHide(0); 
        }

        /// <summary>
        /// 当死神触发ppt
        /// </summary>
        private void HoverHandler(UnitController unitCtrl)
        {
            if (m_isPickOver) return;
            Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show("取走此物，死神降临！", 1f);
            m_grimReaper.GetComponent<ModelSpineCmp>().SmoothShow(0.3f);
        }

        /// <summary>
        /// 当死神鼠标脱离ppt
        /// </summary>
        private void HoverExitHandler(UnitController unitCtrl)
        {
            if (m_isPickOver) return;
            m_grimReaper.GetComponent<ModelSpineCmp>().SmoothHide(0.3f);
        }

        /// <summary>
        /// 捡起ppt
        /// </summary>
        private void PickUpHandler(UnitController unitCtrl)
        {
            if (m_isPickOver) return;
            Item.Item item = null;
            // Only weapons and ornaments become items. Any other kind, or weapon data that is
            // neither sword nor gun, leaves item null, so the pick-up does nothing and the table
            // stays usable.
            switch ((ItemKind) _itemData.Type)
            {
                case ItemKind.Weapon:
                    if (_itemData is SwordData)
                    {
                        item = new SwordItem(_itemData as SwordData, 1, (ItemQuality) _itemData.Quality, 3);
                    }
                    else if (_itemData is GunData)
                    {
                        item = new GunItem(_itemData as GunData, 1, (ItemQuality) _itemData.Quality, 3);
                    }

                    break;
                case ItemKind.Ornament:
                    // Ornaments are always created as white quality, while weapons keep the
                    // quality from their data.
                    item = new Item.Item(_itemData, 1, ItemQuality.white, 0);
                    break;
            }

            if (item != null)
            {
                var heroCmp = unitCtrl.GetComponent<HeroCmp>();
                // The item is handed over at the icon's position, and the icon is cleared right
                // after so the table looks empty.
                heroCmp.PickUpItem(item, _icon.transform.position);
                _icon.sprite = null;
                m_grimReaper.Startup();
                m_isPickOver = true;
            }
        }
    }
}

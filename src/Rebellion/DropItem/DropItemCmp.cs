/*
 * Holds the item a dropped object stands for and supplies its item UI and its quality light. Awake
 * finds the skin and pickup components on the same object; either one may be missing. Init stores
 * the item, has the skin draw it and clears old pickup subscribers, and it must run before
 * ShowLight or any reader of Item. The static helpers turn an item's kind into a short hover
 * message, show a picked message for blueprints, and fetch a light object by quality.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion.DropItem
{
    [AddComponentMenu("DropItem/DropItemCmp")]
    public class DropItemCmp : MonoBehaviour
    {
        /// <summary>
        /// This is set by Init and stays null before it.
        /// </summary>
        protected ItemBase ItemInfo;

        public ItemBase Item { get { return ItemInfo; } }

        ADropItemSkinCmp _skinCmp;
        APickupCmp _pickupCmp;
        private void Awake()
        {
            _skinCmp = GetComponent<ADropItemSkinCmp>();
            _pickupCmp = GetComponent<APickupCmp>();
        }

        public void Init(ItemBase item)
        {
            ItemInfo = item;

            if (_skinCmp)
            {
                _skinCmp.Init(item);
            }

            if (_pickupCmp)
            {
                // Clearing here drops listeners left from an earlier item, so handlers only see
                // pickups of the item set now.
                _pickupCmp.ClearEvent();
            }
        }

        public void ShowLight()
        {
            // The light becomes a sibling of the drop, not its child, so it does not follow the
            // drop's own movement.
            GameObject obj = GetLight(ItemInfo.Quality);
            if (obj != null)
            {
                obj.transform.position = transform.position;
                obj.transform.parent = transform.parent;
            }

            // ShowLight must follow Init, because Init's ClearEvent would remove this handler and
            // leave the light in place after a pickup.
            GetComponent<APickupCmp>().Picked += (sender, mgr) =>
            {
                TrashMan.despawn(obj);
            };
        }

        /// <summary>
        /// Each kind shows its own text at pos in the first panel. Weapons also fill a second panel
        /// with the full item, ability items also open the ability display, and kinds not listed
        /// show nothing.
        /// </summary>
        public static void ShowItemInfo(ItemBase item,Vector2 pos)
        {
            switch(item.ItemType)
            {
                case ItemKind.Weapon:
                    {
                        // Each branch casts to the class its kind uses, so ItemType and the data
                        // class must match.
                        WeaponItem weapon = item as WeaponItem;
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(weapon.ItemDataBase.Name, weapon.Level.ToString(),pos);
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI2>().ShowItemMessage(item as Rebellion.Item.Item);
                        break;
                    }
                case ItemKind.Ammo:
                    {
                        AmmoData data = item.ItemDataBase as AmmoData;
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(data.Ammo+"%弹夹", pos);
                        break;
                    }
                case ItemKind.Coin:
                    {
                        CoinData data = item.ItemDataBase as CoinData;
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(data.Coin+"金币", pos);
                        break;
                    }
                case ItemKind.LifeFlask:
                    {
                        LifeFlaskData data = item.ItemDataBase as LifeFlaskData;
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(data.Life + "生命", pos);
                        break;
                    }
                case ItemKind.Blueprint:
                    {
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage("图纸", pos);
                        break;
                    }
                case ItemKind.Ornament:
                    {
                        ItemData data = item.ItemDataBase as ItemData;
                        // Ornaments describe only their first ability, so Abilities needs at least
                        // one entry.
                        string abilityName = data.Abilities[0];
                        // The description key is the ability key with GameConfig.DescriptionSuffix
                        // added, and it is translated like the name.
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(LocalizationManager.Translate(item.ItemDataBase.Name) +":"+ LocalizationManager.Translate(abilityName+GameConfig.DescriptionSuffix), pos);
                        break;
                    }
                case ItemKind.Ability:
                    {
                        RandomItemAbilityData data = item.ItemDataBase as RandomItemAbilityData;
                        // Ability items use their own name as the title key, and that name plus
                        // the suffix as the description key.
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage(LocalizationManager.Translate(data.Name) + ":" + LocalizationManager.Translate(data.Name + GameConfig.DescriptionSuffix), pos);
                        GameUI.Instance.AbilityDisplay.Show();
                        break;
                    }
                case ItemKind.TempArmor:
                    {
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage("临时护盾", pos);
                        break;
                    }
                case ItemKind.MaxArmor:
                    {
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage("+1护盾上限", pos);
                        break;
                    }
                case ItemKind.MaxLife:
                    {
                        Singleton<DialogManager>.Instance.Find<ItemMessageUI>().ShowItemMessage("+1生命上限", pos);
                        break;
                    }
            }
        }

        /// <summary>
        /// Only blueprints show a message. id is looked up as weapon data, so a blueprint's id must
        /// be a weapon id in config.
        /// </summary>
        public static void ShowItemPickedInfo(ItemKind type,int id)
        {
            switch (type)
            {
                case ItemKind.Blueprint:
                    WeaponData data = ConfigManager.Instance.GetWeaponData(id);
                    // The weapon name is wrapped in a rich-text color tag after the translated
                    // tip.
                    Singleton<DialogManager>.Instance.Find<GameMessageUI>().Show( LocalizationManager.Translate("blueprint_tip") + "<color=orange>" + data.Name + "</color>", 3);
                    break;
            }
        }

        /// <summary>
        /// Maps each listed quality to its light prefab path and returns the object
        /// AssetBundleManager gives for that path. ShowLight checks the result for null before
        /// placing it.
        /// </summary>
        public static GameObject GetLight(ItemQuality quality)
        {
            string assetPath;
            switch (quality)
            {
                case ItemQuality.white:
                    assetPath = "item/WhiteDropItemLight";
                    break;
                case ItemQuality.green:
                    assetPath = "item/GreenDropItemLight";
                    break;
                case ItemQuality.blue:
                    assetPath = "item/BlueDropItemLight";
                    break;
                case ItemQuality.purple:
                    assetPath = "item/PurpleDropItemLight";
                    break;
                case ItemQuality.golden:
                    assetPath = "item/GoldenDropItemLight";
                    break;
                case ItemQuality.pink:
                    assetPath = "item/PinkDropItemLight";
                    break;
                case ItemQuality.black:
                    assetPath = "item/BlackDropItemLight";
                    break;
                default:
                    assetPath = "";
                    break;
            }

            return AssetBundleManager.GetRecycledGameObject(assetPath, true);
        }
    }
}
